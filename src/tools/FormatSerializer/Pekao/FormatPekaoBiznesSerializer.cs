/*
 * Writes transfers in a block layout, wrapping each one in braced blocks that hold bank
 * identifiers and tagged fields. Serialize receives values one by one, and a Nagłówek value stores
 * its transfer list in _przelewy. The first PrzelewBase after that writes the file header, which
 * takes its total and count from that list. Each transfer then goes through SerializePrzelew,
 * which writes the opening blocks, calls InternalSerializePrzelew for the fields and closes with
 * "-}". The Nagłówek must arrive before the first transfer, or the header shows a total and a
 * count of zero.
 */
using Soneta.Kadry;
using Soneta.Kasa;
using Soneta.Core;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace dorbenor.tools.FormatSerializer.Pekao
{
    public class FormatPekaoBiznesSerializer : FormatEksportuPrzelewówSerializer
    {
        /// <summary>
        /// Stays true until the header is written. It is never reset, so one instance writes one
        /// header.
        /// </summary>
        private bool _writerHeader = true;

        /// <summary>
        /// Stays empty until a Nagłówek value arrives; only WriteHeader reads it.
        /// </summary>
        private IEnumerable<PrzelewBase> _przelewy = [];

        public override Type ParametersType { get => typeof(ParametryPekaoBiznes); }

        private static string RemovePolishCharacters(string input)
        {
            var polishCharMap = new[]
            {
                Tuple.Create('ą', 'a'), Tuple.Create('ę', 'e'), Tuple.Create('ć', 'c'),
                Tuple.Create('ł', 'l'), Tuple.Create('ń', 'n'), Tuple.Create('ó', 'o'),
                Tuple.Create('ś', 's'), Tuple.Create('ż', 'z'), Tuple.Create('ź', 'z'),
                Tuple.Create('Ą', 'A'), Tuple.Create('Ę', 'E'), Tuple.Create('Ć', 'C'),
                Tuple.Create('Ł', 'L'), Tuple.Create('Ń', 'N'), Tuple.Create('Ó', 'O'),
                Tuple.Create('Ś', 'S'), Tuple.Create('Ż', 'Z'), Tuple.Create('Ź', 'Z')
            };
            foreach (var pair in polishCharMap)
                input = input.Replace(pair.Item1, pair.Item2);
            return input;
        }

        protected override void Serialize(TextWriter stream, ParametryEksportuPrzelewów stdp, object value)
        {
            // The list is stored before the type check below, which then returns for the Nagłówek
            // value itself.
            if (value is InformacjaOPrzelewach.Nagłówek naglowek) _przelewy = naglowek.Przelewy;
            if (!(value is PrzelewBase p)) return;
            if (_writerHeader)
            {
                WriteHeader(stream, p, stdp);
                _writerHeader = false;
            }
            SerializePrzelew(stream, p, stdp);
        }

        private void WriteHeader(TextWriter writer, PrzelewBase p, ParametryEksportuPrzelewów stdp)
        {
            // The leading line break is trimmed so the file does not begin with an empty line. The
            // reference is REF plus the current tick count cast to int, cut to 16 characters.
            writer.Write(ParseHeader("01").TrimStart(System.Environment.NewLine.ToCharArray()) + LeftAndClear($"REF{(int)DateTime.Now.Ticks}", 16));
            // The header amount is the total of the batch's transfers and uses the pl-PL format,
            // with a comma as the decimal separator; field 03 is their number.
            writer.Write(ParseHeader("02") + LeftAndClear($"{_przelewy.Sum(x => x.Kwota.Value).ToString(CultureInfo.GetCultureInfo("pl-PL"))}", 17));
            writer.Write(ParseHeader("03") + _przelewy.Count());
            writer.Write(ParseHeader("04") + stdp.ZRachunku.Rachunek.SWIFT);
            writer.Write(ParseHeader("05") + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.Pieczątka.NazwaSkrócona, 35));
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.AdresSiedziby.Linia1, 35));
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.AdresSiedziby.Linia2, 35));
            // Only the file name of the export path is written, cut to 12 characters.
            writer.Write(ParseHeader("07") + LeftAndClear(Path.GetFileName(stdp.ExportPathName), 12));
        }

        private static string ParseHeader(string code)
        {
            return $"{System.Environment.NewLine}:{code}:";
        }

        private static string LeftAndClear(string value, int max)
        {
            // The value is cut before letters are replaced. Example: ("Łódź Sp. z o.o.", 12)
            // returns "Lodz Sp. z o". The value must not be null.
            return RemovePolishCharacters(value.Substring(0, Math.Min(value.Length, max)));
        }

        private void InternalSerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
        {
            // For a Pracownik, the field 20 reference is the employee's Kod; otherwise it is the
            // transfer number. Both are cut to 16 characters.
            if (przelew.Podmiot is Pracownik prac)
                writer.Write(ParseHeader("20") + LeftAndClear(prac.Kod, 16));
            else
                writer.Write(ParseHeader("20") + LeftAndClear(przelew.Numer.ToString(), 16));

            // Writes the yyMMdd date, the upper-case currency symbol and the amount in pl-PL
            // format, so 1234.5 becomes "1234,5".
            writer.Write(ParseHeader("32A") + przelew.Data.ToString("yyMMdd") + przelew.Kwota.Symbol.ToUpper() + przelew.Kwota.Value.ToString(CultureInfo.GetCultureInfo("pl-PL")));
            writer.Write(ParseHeader("50") + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.Pieczątka.NazwaSkrócona, 35));
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.AdresSiedziby.Linia1, 35));
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.AdresSiedziby.Linia2, 35));
            // Field 52D holds the own account's PełnyNRB with dashes and spaces removed, followed
            // on the next line by the currency and amount again.
            writer.Write(ParseHeader("52D") + stdp.ZRachunku.Rachunek.Numer.PełnyNRB.Replace("-", string.Empty).Replace(" ", string.Empty) + System.Environment.NewLine);
            writer.Write(przelew.Kwota.Symbol.ToUpper() + przelew.Kwota.Value.ToString(CultureInfo.GetCultureInfo("pl-PL")));
            // The orderer's and the recipient's countries after 14 spaces of indent.
            writer.Write(System.Environment.NewLine + new string(' ', 14) + " " + RemovePolishCharacters(przelew.RachunekZleceniodawcy.Kraj) + " " + RemovePolishCharacters(przelew.RachunekOdbiorcy.Kraj));

            // If the recipient's bank has a SWIFT code, 57A holds it cut to 11 characters.
            // Otherwise 57D holds the bank name and two address lines, each cut to 35.
            if (!string.IsNullOrWhiteSpace(przelew.Rachunek.Rachunek.SWIFT))
            {
                writer.Write(ParseHeader("57A") + LeftAndClear(przelew.Rachunek.Rachunek.SWIFT, 11));
            }
            else
            {
                writer.Write(ParseHeader("57D") + LeftAndClear(przelew.Rachunek.Rachunek.Bank.Nazwa, 35));
                writer.Write(System.Environment.NewLine);
                writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia1, 35) + System.Environment.NewLine);
                writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia2, 35));
            }

            writer.Write(ParseHeader("59") + "/" + przelew.RachunekOdbiorcy.PełnyNRB.Replace("-", string.Empty).Replace(" ", string.Empty) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Nazwa, 35) + System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia1, 35) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia2, 35));
            writer.Write(ParseHeader("70") + LeftAndClear(przelew.Tytulem1, 35) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Tytulem2, 35) + System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            // A PrzelewWalutowy writes its own charge code by its enum name, and any other
            // transfer gets OUR. Field 72 after it is always the fixed "00 00 00 00".
            if (przelew is PrzelewWalutowy pw) writer.Write(ParseHeader("71A") + pw.KodOplaty.ToString());
            else writer.Write(ParseHeader("71A") + "OUR");
            writer.Write(ParseHeader("72") + "00 00 00 00");
            // Four line breaks end the field block before SerializePrzelew writes the closing
            // "-}".
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
        }
        private void SerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
        {
            // Block 1 holds F01 and the ordering account's SWIFT padded with X to 12 characters.
            // An 8-character code gets XXXX appended, and an empty code becomes twelve X. A null
            // code throws.
            writer.Write(System.Environment.NewLine + "{1:F01" + stdp.ZRachunku.Rachunek.SWIFT.PadRight(12, 'X'));
            // The transfer number is capped at 9999 and written as 4 digits, then the number plus
            // 100000 is capped at 999999 and written as 6. Number 42 gives "0042" and "100042";
            // number 12345 gives "9999" and "112345".
            writer.Write(Math.Min(przelew.Numer.Numer, 9999).ToString("D4"));
            writer.Write(Math.Min(przelew.Numer.Numer + 100000,999999).ToString("D6")+"}");
            // Block 2 holds the recipient bank's SWIFT, padded the same way, and "{4:" then opens
            // the field block that InternalSerializePrzelew fills.
            writer.Write("{2:I100" + przelew.Rachunek.Rachunek.SWIFT.PadRight(12, 'X') + "N1}{4:");
            InternalSerializePrzelew(writer, przelew, stdp);
            writer.Write("-}");

        }
    }
}
