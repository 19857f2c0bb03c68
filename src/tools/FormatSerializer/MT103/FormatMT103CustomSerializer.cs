/*
 * Writes transfer records as text in a tagged-field layout, where each field starts on a new line
 * with a ":code:" tag. Serialize receives values one at a time and ignores anything that is not a
 * PrzelewBase. Before the first transfer it sees, it writes a file header, using the writerHeader
 * flag as state shared across calls. Each transfer then passes through SerializePrzelew to
 * InternalSerializePrzelew, which writes the fields in a fixed order. Free text passes through
 * LeftAndClear, which cuts it to the field width and replaces Polish letters with plain ASCII
 * ones.
 */
using Soneta.Kadry;
using Soneta.Kasa;
using Soneta.Core;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace dorbenor.tools.FormatSerializer.MT103
{
    public class FormatMT103CustomSerializer : FormatEksportuPrzelewówSerializer
    {
        /// <summary>
        /// Stays true until the first transfer has been written along with the header. It is never
        /// reset, so one instance writes one header.
        /// </summary>
        private bool writerHeader = true;

        public override Type ParametersType { get => typeof(ParametryMT103Custom); }

        /// <summary>
        /// Replaces each of the 18 listed Polish letters, upper and lower case, with its base Latin
        /// letter; every other character is left unchanged.
        /// </summary>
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
            // Values of any other type produce no output.
            if (!(value is PrzelewBase p)) return;
            if (writerHeader)
            {
                WriteHeader(stream, p, stdp);
                writerHeader = false;
            }
            SerializePrzelew(stream, p, stdp);
        }

        private void WriteHeader(TextWriter writer, PrzelewBase p, ParametryEksportuPrzelewów stdp)
        {
            // TrimStart removes the line break that ParseHeader puts before the tag, so the output
            // does not begin with an empty line. The reference is REF followed by the current tick
            // count cast to int, cut to 16 characters.
            writer.Write(ParseHeader("01").TrimStart(System.Environment.NewLine.ToCharArray()) + LeftAndClear($"REF{(int)DateTime.Now.Ticks}", 16));
            writer.Write(ParseHeader("04") + stdp.ZRachunku.Rachunek.SWIFT);
            writer.Write(ParseHeader("05") + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.Pieczątka.NazwaSkrócona, 35));
            writer.Write(System.Environment.NewLine);
            // The name and two address lines are each cut to 35 characters, with an empty line
            // between the name and the first address line.
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.AdresSiedziby.Linia1, 35));
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(p).Config.Firma.AdresSiedziby.Linia2, 35));
            // Only the file name of the export path is written, without folders, cut to 12
            // characters.
            writer.Write(ParseHeader("07") + LeftAndClear(Path.GetFileName(stdp.ExportPathName), 12));
        }

        private static string ParseHeader(string code)
        {
            // Example: "20" gives Environment.NewLine followed by ":20:".
            return $"{System.Environment.NewLine}:{code}:";
        }

        private static string LeftAndClear(string value, int max)
        {
            // The value is cut first and its letters replaced after. Each replacement is one
            // character for one, so the length stays at most max. Example: ("Łódź Sp. z o.o.", 12)
            // keeps "Łódź Sp. z o" and returns "Lodz Sp. z o". The value must not be null.
            return RemovePolishCharacters(value.Substring(0, Math.Min(value.Length, max)));
        }

        private void InternalSerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
        {
            writer.Write(ParseHeader("20") + LeftAndClear(przelew.Numer.ToString(), 16));

            // Writes the date as yyMMdd, then the currency symbol in upper case, then the amount
            // in pl-PL format with a decimal comma, so 1234.5 becomes "1234,5".
            writer.Write(ParseHeader("32A") + przelew.Data.ToString("yyMMdd") + przelew.Kwota.Symbol.ToUpper() + przelew.Kwota.Value.ToString(CultureInfo.GetCultureInfo("pl-PL")));
            writer.Write(ParseHeader("50") + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.Pieczątka.NazwaSkrócona, 35));
            writer.Write(System.Environment.NewLine);
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.AdresSiedziby.Linia1, 35));
            writer.Write(System.Environment.NewLine + LeftAndClear(CoreModule.GetInstance(przelew).Config.Firma.AdresSiedziby.Linia2, 35));
            // The own account number follows a "/D/" prefix, and its Kierunek value goes on the
            // next line.
            writer.Write(ParseHeader("52A") + "/D/" + stdp.ZRachunku.Rachunek.Numer.ToPlain());
            writer.Write(System.Environment.NewLine + stdp.ZRachunku.Rachunek.Numer.Kierunek);

            // If the recipient's bank has a SWIFT code, field 57A holds it cut to 11 characters.
            // Otherwise 57D holds the bank's name and two address lines, each cut to 35.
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

            // The recipient account comes from PełnyNRB with dashes and spaces removed, so "12
            // 3456-7890" becomes "1234567890".
            writer.Write(ParseHeader("59") + "/" + przelew.RachunekOdbiorcy.PełnyNRB.Replace("-", string.Empty).Replace(" ", string.Empty) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Nazwa, 35) + System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia1, 35) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia2, 35));
            writer.Write(ParseHeader("70") + LeftAndClear(przelew.Tytulem1, 35) + System.Environment.NewLine);
            writer.Write(LeftAndClear(przelew.Tytulem2, 35) + System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
            // This check runs only after every field up to 70 is already on the writer, so when it
            // throws, those fields stay in the output.
            if (przelew.Pozycje.FirstOrDefault()?.DokPrzelew == null) throw new Exception("Brak zobowiązania dla " + przelew);
            // The charge code selects both the 71A value and the account in field 72. BEN and
            // SHAwBEN give BEN with the recipient's account, and OUR gives the own account. SHA
            // gives the account stored in the source account's RachunekGlownyOplat feature, and
            // any other code throws.
            switch (przelew.KodOplaty)
            {
                case PrzelewWalutowyKodOplaty.BEN:
                case PrzelewWalutowyKodOplaty.SHAwBEN:
                    writer.Write(ParseHeader("71A") + "BEN");
                    writer.Write(ParseHeader("72") + przelew.RachunekOdbiorcy.ToPlain() + System.Environment.NewLine);
                    break;
                case PrzelewWalutowyKodOplaty.OUR:
                    writer.Write(ParseHeader("71A") + "OUR");
                    writer.Write(ParseHeader("72") + stdp.ZRachunku.Rachunek.Numer.ToPlain() + System.Environment.NewLine);
                    break;
                case PrzelewWalutowyKodOplaty.SHA:
                    writer.Write(ParseHeader("71A") + "SHA");
                    writer.Write(ParseHeader("72") + stdp.ZRachunku.Features.GetString("RachunekGlownyOplat") + System.Environment.NewLine);
                    break;
                default:
                    throw new Exception($"KodOplaty '{przelew.KodOplaty}' nie obsługiwany");
            }
            // If EwidencjaSP or Waluta is null, the comparison is true. So the TKDW line with the
            // ddMMyy date is written for every case except an EUR register.
            if (przelew.EwidencjaSP?.Waluta?.Symbol != "EUR")
                writer.Write("TKDW" + przelew.Data.ToString("ddMMyy") + System.Environment.NewLine);
            writer.Write(System.Environment.NewLine);
        }
        private void SerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
        {
            InternalSerializePrzelew(writer, przelew, stdp);
        }
    }
}
