/*
 * Reads a text stream line by line and yields each line as a CsvReaderRow of string fields,
 * numbered by a running line counter. The reader owns the StreamReader and disposes it. The
 * enumerator shares that StreamReader and the LineNumber counter with the reader. Only one
 * enumeration per instance is allowed, so rows can't be replayed. Header handling applies only
 * when the counter reaches 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorbeNor.Utils.Core.Parsers.Csv
{
    public class CsvReader : IDisposable, IEnumerable<CsvReaderRow>
    {
        private readonly StreamReader reader;
        private Enumerator? enumerator;

        public char Delimiter { get; set; } = ',';
        public char Quote { get; set; } = '"';

        public CsvReader(Stream stream, Encoding? encoding = null) => reader = new(stream, encoding ?? new UTF8Encoding(false));
        /// <summary>
        /// The file is opened read-only but shared for read and write, so another process may keep
        /// writing to it.
        /// </summary>
        public CsvReader(string path, Encoding? encoding = null) => reader = new(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding ?? new UTF8Encoding(false));

        public HeaderBehavior Header { get; set; }
        public int LineNumber { get; set; }

        public void Dispose() => reader.Dispose();
        IEnumerator<CsvReaderRow> IEnumerable<CsvReaderRow>.GetEnumerator()
        {
            // Any second GetEnumerator call throws, even after the first enumeration has finished.
            if (enumerator is not null)
                throw new Exception("Multiple enumerations are not supported. Create new CsvReader object");

            return enumerator = new(this);
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<CsvReaderRow>)this).GetEnumerator();

        private class Enumerator : IEnumerator<CsvReaderRow>
        {
            public CsvReaderRow Current { get; private set; }
            object IEnumerator.Current => Current;

            private readonly CsvReader reader;

            public Enumerator(CsvReader reader)
            {
                this.reader = reader;
            }

            public void Dispose()
            {

            }

            public bool MoveNext()
            {
                var line = reader.reader.ReadLine();

                if (line is null)
                {
                    return false;
                }

                Current = [];
                reader.LineNumber++;
                Current.LineNumber = reader.LineNumber;

                // Fields are split on every Delimiter character, including one inside quotes; a
                // line with no Delimiter gives a single field.
                var values = line.Split(reader.Delimiter);

                // Trim removes every leading and trailing Quote, so "\"x\"" becomes x and
                // "\"\"x\"\"" also becomes x; a doubled Quote inside a field stands for one.
                for (var i = 0; i < values.Length; i++)
                    values[i] = values[i].Trim(reader.Quote).Replace($"{reader.Quote}{reader.Quote}", $"{reader.Quote}");

                // Header handling depends on the counter, so setting LineNumber above zero before
                // reading skips it.
                if (reader.LineNumber == 1)
                {
                    switch (reader.Header)
                    {
                        case HeaderBehavior.NoHeader:
                            break;
                        case HeaderBehavior.Ignore:
                            // Reads the next line instead, so the first row returned carries line
                            // number 2.
                            return MoveNext();
                        case HeaderBehavior.AsFirstRecord:
                            Current.IsHeader = true;
                            Current.LineNumber = 0;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                Current.AddRange(values);
                return true;
            }

            void IEnumerator.Reset()
            {

            }
        }
    }
}
