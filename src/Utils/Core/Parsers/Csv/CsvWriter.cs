/*
 * Writes CSV lines either from raw string arrays or from objects whose properties carry
 * CsvColumnAttribute. The object overload reflects each type once and caches compiled getters with
 * their attributes in column order. It can emit a header row and formats every value with
 * CultureInfo, then hands the strings to the string-array overload. That overload applies quoting,
 * the delimiter and the fixed column count. AutoFlush pushes each write straight to the stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace DorbeNor.Utils.Core.Parsers.Csv
{
    public class CsvWriter : IDisposable
    {
        private readonly StreamWriter writer;
        private string format = "\"{0}\"";
        /// <summary>
        /// Per row type, the compiled property getters paired with their column attributes, in
        /// output order.
        /// </summary>
        private readonly Dictionary<Type, List<(Func<object, object>, CsvColumnAttribute)>> cache = [];

        private char? quote = '"';
        private bool writeHeader = true;

        public int FixedColumnCount { get; set; } = -1;
        public char Delimiter { get; set; } = ',';
        public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;

        public CsvWriter(Stream stream, Encoding? encoding = null) => writer = new(stream, encoding ?? new UTF8Encoding(false)) { AutoFlush = true };
        public CsvWriter(string path, Encoding? encoding = null) => writer = new(new FileStream(path, FileMode.Create), encoding ?? new UTF8Encoding(false)) { AutoFlush = true };

        public bool IgnoreHeader { get; set; }
        public char? Quote
        {
            get => quote;
            set
            {
                quote = value;
                // Keeps format in step with Quote: a quote character wraps {0} on both sides, and
                // null leaves plain {0} so values are written unquoted.
                format = value is null ? "{0}" : $"{value}{{0}}{value}";
            }
        }

        public void Dispose()
        {
            writer?.Dispose();
        }

        public void WriteRow(object row)
        {
            var type = row.GetType();

            if (!cache.ContainsKey(type))
            {
                cache[type] = [];

                foreach (var prop in type.GetProperties())
                {
                    if (prop.GetCustomAttribute<CsvColumnAttribute>(true) is { } csvColumnAttribute)
                    {
                        // Index is clamped to the columns inserted so far, so the result depends
                        // on property order: A(2), B(0), C(1) give [A], then [B,A], then [B,C,A].
                        var index = MathUtils.Clamp(csvColumnAttribute.Index, 0, cache[type].Count);

                        cache[type].Insert(index, (BuildGetAccessor(prop.GetGetMethod()!), csvColumnAttribute));
                    }
                }
            }

            var values = new string[cache[type].Count];

            // writeHeader belongs to the writer, not to a type, so only the first object row can
            // emit a header, even when it has none.
            if (writeHeader && !IgnoreHeader)
            {
                bool headerExists = false;
                for (int i = 0; i < cache[type].Count; i++)
                {
                    if (cache[type][i].Item2.Header is not null)
                    {
                        values[i] = cache[type][i].Item2.Header;
                        headerExists = true;
                    }

                    // Only a null header after a named one throws; nulls before the first named
                    // column are written as empty fields.
                    if (headerExists && cache[type][i].Item2.Header is null)
                        throw new Exception($"Partial headers are not supported. Set header names for all columns or null them to ignore header");
                }

                if (headerExists)
                    WriteRow(values);

                writeHeader = false;
            }

            for (int i = 0; i < cache[type].Count; i++)
            {
                var data = cache[type][i].Item1(row);

                // Strings match IConvertible, not IFormattable; null data falls to the last arm
                // and becomes an empty string.
                values[i] = data switch
                {
                    IFormattable formattable => formattable.ToString(cache[type][i].Item2.Format, CultureInfo),
                    IConvertible convertible => convertible.ToString(CultureInfo),
                    _ => data?.ToString() ?? string.Empty,
                };
            }

            WriteRow(values);
        }

        private static Func<object, object> BuildGetAccessor(MethodInfo method)
        {
            var objParameter = Expression.Parameter(typeof(object), "o");

            // Compiles o => (object)((DeclaringType)o).Getter() once per property, so rows don't
            // pay for a reflection invoke.
            return Expression.Lambda<Func<object, object>>(
                Expression.Convert(Expression.Call(
                    Expression.Convert(objParameter, method.DeclaringType!),
                    method),
                typeof(object)),
                objParameter
            ).Compile();
        }

        public void WriteRow(params string[] values)
        {
            // FixedColumnCount -1 follows values.Length; otherwise extra values are dropped and
            // missing ones padded, so 3 with ["a"] writes "a","","".
            for (int i = 0, count = FixedColumnCount is -1 ? values.Length : FixedColumnCount; i < count; i++)
            {
                if (i > 0)
                    writer.Write(Delimiter);

                // Indexes past the end of values write an empty quoted field. A Quote inside a value
                // is doubled.
                var value = i < values.Length ? values[i] : string.Empty;
                writer.Write(format, quote is null ? value : value?.Replace($"{quote}", $"{quote}{quote}"));
            }

            writer.WriteLine();
        }
    }
}
