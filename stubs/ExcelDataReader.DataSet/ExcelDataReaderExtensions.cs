// Replacement for the ExcelDataReader.DataSet package (not served by the registry), built on the real ExcelDataReader's reader.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ExcelDataReader
{
    /// <summary>
    /// Options for one sheet's table.
    /// </summary>
    public class ExcelDataTableConfiguration
    {
        /// <summary>The first row gives the column names and is not added as data.</summary>
        public bool UseHeaderRow { get; set; }
    }

    /// <summary>
    /// Options for the whole data set.
    /// </summary>
    public class ExcelDataSetConfiguration
    {
        /// <summary>Called once per sheet, with the reader on that sheet.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }

        /// <summary>Columns get the type of their cells when all non-empty cells share one type.</summary>
        public bool UseColumnDataType { get; set; } = true;
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// Reads every sheet into its own DataTable, named after the sheet.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            configuration ??= new ExcelDataSetConfiguration();
            self.Reset();
            var result = new DataSet();
            do
            {
                var tableConfiguration = configuration.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
                result.Tables.Add(ReadTable(self, tableConfiguration, configuration.UseColumnDataType));
            }
            while (self.NextResult());

            return result;
        }

        private static DataTable ReadTable(IExcelDataReader reader, ExcelDataTableConfiguration configuration, bool useColumnDataType)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (var i = 0; i < values.Length; i++)
                    values[i] = reader.GetValue(i);
                rows.Add(values);
            }

            var width = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            string[] header = null;
            if (configuration.UseHeaderRow && rows.Count > 0)
            {
                header = rows[0].Select(v => v?.ToString()).ToArray();
                rows.RemoveAt(0);
            }

            var table = new DataTable(reader.Name);
            for (var i = 0; i < width; i++)
            {
                var name = header != null && i < header.Length && !string.IsNullOrEmpty(header[i]) ? header[i] : $"Column{i}";
                var unique = name;
                for (var n = 1; table.Columns.Contains(unique); n++)
                    unique = $"{name}_{n}";

                var types = rows.Select(r => i < r.Length ? r[i] : null).Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
                table.Columns.Add(unique, useColumnDataType && types.Count == 1 ? types[0] : typeof(object));
            }

            foreach (var values in rows)
            {
                var row = table.NewRow();
                for (var i = 0; i < values.Length; i++)
                    row[i] = values[i] ?? DBNull.Value;
                table.Rows.Add(row);
            }

            return table;
        }
    }
}
