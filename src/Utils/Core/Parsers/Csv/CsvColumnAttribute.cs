/*
 * Marks a property as a CSV column for CsvWriter, with its header text, its position among the
 * columns and an optional format string for IFormattable values.
 */
using System;

namespace DorbeNor.Utils.Core.Parsers.Csv
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CsvColumnAttribute : Attribute
    {
        public CsvColumnAttribute(string header, int index)
        {
            Header = header;
            Index = index;
        }

        public string Header { get; }
        public int Index { get; }
        public string? Format { get; set; }
    }
}
