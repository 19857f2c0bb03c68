using System;
using System.Collections.Generic;
using System.Globalization;

namespace DorbeNor.Utils.Core.Parsers.Csv
{
    public class CsvReaderRow : List<string>
    {
        public CsvReaderRow(params string[] values)
        {
            AddRange(values);
        }

        public bool IsHeader { get; set; }
        public int LineNumber { get; set; }

        /// <summary>
        /// Throws if index is out of range. double and decimal allow only a decimal point, so
        /// "3.14" parses but "-1.5" and "1,000" throw. The default is the invariant culture. Other
        /// types go through Convert.ChangeType with the same culture.
        /// </summary>
        public T Get<T>(int index, CultureInfo? cultureInfo = null)
        {
            var val = this[index];

            if (typeof(T) == typeof(double))
            {
                return (T)(object)double.Parse(val, NumberStyles.AllowDecimalPoint, cultureInfo ?? CultureInfo.InvariantCulture);
            }
            if (typeof(T) == typeof(decimal))
            {
                return (T)(object)decimal.Parse(val, NumberStyles.AllowDecimalPoint, cultureInfo ?? CultureInfo.InvariantCulture);
            }

            return (T)Convert.ChangeType(this[index], typeof(T), cultureInfo ?? CultureInfo.InvariantCulture);
        }
    }
}
