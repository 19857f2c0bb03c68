/*
 * Writes each payment transfer as an MT101-style SWIFT request; header and footer objects produce
 * no output. For every transfer, InternalSerializePrzelew writes tagged fields in a fixed order:
 * reference, sequence, ordering party and account with company data, execution date, instruction
 * code, amount, beneficiary's bank, beneficiary, title and charges. It then ends the line. Text
 * goes through LeftAndClear, which cuts a value to a length and replaces Polish letters.
 */
using dorbenor.tools.FormatSerializer.MT100;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.MT101;

public class FormatMT101Serializer : FormatEksportuPrzelewówSerializer
{
    public override Type ParametersType => typeof(ParametryMT101);

    /// <summary>
    /// Replaces the 18 Polish letters with plain ones; for example "Źródło" becomes "Zrodlo".
    /// </summary>
    private static string RemovePolishCharacters(string input)
    {
        Tuple<char, char>[] replacements =
        [
            Tuple.Create('ą', 'a'), Tuple.Create('ę', 'e'),
            Tuple.Create('ć', 'c'), Tuple.Create('ł', 'l'),
            Tuple.Create('ń', 'n'), Tuple.Create('ó', 'o'),
            Tuple.Create('ś', 's'), Tuple.Create('ż', 'z'),
            Tuple.Create('ź', 'z'), Tuple.Create('Ą', 'A'),
            Tuple.Create('Ę', 'E'), Tuple.Create('Ć', 'C'),
            Tuple.Create('Ł', 'L'), Tuple.Create('Ń', 'N'),
            Tuple.Create('Ó', 'O'), Tuple.Create('Ś', 'S'),
            Tuple.Create('Ż', 'Z'), Tuple.Create('Ź', 'Z')
        ];

        foreach (var replacement in replacements)
        {
            input = input.Replace(replacement.Item1, replacement.Item2);
        }

        return input;
    }

    /// <summary>
    /// Only transfers are written, one per call, with no state shared between calls.
    /// </summary>
    protected override void Serialize(TextWriter stream, ParametryEksportuPrzelewów stdp, object value)
    {
        if (value is PrzelewBase przelew)
        {
            SerializePrzelew(stream, przelew, stdp);
        }
    }

    /// <summary>
    /// Puts a tag on a new line; for example "30" gives a line break and :30:.
    /// </summary>
    private static string ParseHeader(string code)
        => Environment.NewLine + ":" + code + ":";

    /// <summary>
    /// Cuts to max characters, then replaces Polish letters; shorter values are kept whole.
    /// </summary>
    private static string LeftAndClear(string value, int max)
        => RemovePolishCharacters(value[..Math.Min(value.Length, max)]);

    private void InternalSerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
    {
        // The first field has no leading line break, and the transfer number is cut to 16
        // characters.
        writer.Write(":20:" + LeftAndClear(przelew.Numer.ToString(), 16));

        // Field 28D holds the same fixed value for every transfer.
        writer.Write(ParseHeader("28D") + LeftAndClear("00001/00001", 11));

        // Field 50L holds a fixed prefix and the ID of the logged-in operator.
        writer.Write(ParseHeader("50L") + "Enova " + przelew.Session.Login.Operator.ID);

        // Field 50H holds a slash and the sending account number, followed by the company name and
        // two address lines.
        writer.Write(ParseHeader("50H") + "/" + stdp.ZRachunku.Rachunek.Numer.ToPlain());

        writer.Write(Environment.NewLine + LeftAndClear(przelew.GetInstance().Config.Firma.Pieczątka.NazwaSkrócona, 35));

        writer.Write(Environment.NewLine + LeftAndClear(przelew.GetInstance().Config.Firma.AdresSiedziby.Linia1, 35));

        // The line is cut to 31 characters before the //PL suffix, so the country code always fits.
        writer.Write(Environment.NewLine + LeftAndClear(przelew.GetInstance().Config.Firma.AdresSiedziby.Linia2, 31) + "//PL");

        writer.Write(ParseHeader("30") + przelew.Data.ToString("yyMMdd"));

        // Field 21 holds the same fixed reference for every transfer.
        writer.Write(ParseHeader("21") + LeftAndClear("MT10125", 16));

        // The instruction code is OTHR/VAT53 when IsMPP is true, otherwise OTHR/DMST.
        writer.Write(ParseHeader("23E") + (przelew.IsMPP() ? "OTHR/VAT53" : "OTHR/DMST"));

        // Amounts use the Polish culture, so the decimal separator is a comma: 1234.5 PLN becomes
        // PLN1234,50, and 0.5 becomes 0,50.
        writer.Write(ParseHeader("32B") + przelew.Kwota.Symbol.ToUpper()
                                        + przelew.Kwota.Value.ToString("0.00",
                                            System.Globalization.CultureInfo.GetCultureInfo("pl-PL")));

        // A blank country, or any country other than PL in any letter case, writes the bank name
        // and address lines; a Polish recipient gets only .//PL in field 57D.
        if (string.IsNullOrWhiteSpace(przelew.RachunekOdbiorcy.Kraj) ||
            przelew.RachunekOdbiorcy.Kraj.ToUpper() != "PL")
        {
            writer.Write(ParseHeader("57D") + LeftAndClear(przelew.Rachunek.Rachunek.Bank.Nazwa, 35) +
                         Environment.NewLine);

            writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia1, 35) +
                         Environment.NewLine);

            writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia2, 35));

            // The country-code suffix is appended to the second address line without a line break.
            writer.Write(LeftAndClear(".//" + przelew.Rachunek.Rachunek.Bank.Adres.KodKraju, 35));
        }
        else
        {
            writer.Write(ParseHeader("57D"));

            writer.Write(LeftAndClear(".//PL", 35));
        }

        writer.Write(ParseHeader("59") + "/" + przelew.RachunekOdbiorcy.ToPlain()
                     + Environment.NewLine);

        writer.Write(LeftAndClear(przelew.Podmiot.Nazwa, 35)
                     + Environment.NewLine);

        writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia1, 35)
                     + Environment.NewLine);

        writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia2, 31)
                     + "//" + przelew.Podmiot.Adres.KodKraju);

        // The title lines are cut to 35 characters, and the second is written only when it has
        // non-blank text.
        writer.Write(ParseHeader("70") + LeftAndClear(przelew.Tytulem1, 35));
        if (!string.IsNullOrWhiteSpace(przelew.Tytulem2))
            writer.Write(Environment.NewLine
                         + LeftAndClear(przelew.Tytulem2, 35));

        // A transfer whose first position has no DokPrzelew stops the export with an exception; by
        // then the fields above are already in the writer.
        var platnosc = przelew.Pozycje.FirstOrDefault();
        if (platnosc?.DokPrzelew == null)
        {
            throw new Exception($"Brak zobowiązania dla {przelew}");
        }

        // The charges code is always OUR.
        writer.Write(ParseHeader("71A") + "OUR");

        writer.WriteLine();
    }

    private void SerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
    {
        InternalSerializePrzelew(writer, przelew, stdp);
    }
}
