/*
 * Writes payment transfers as MT100-style SWIFT messages. The export calls Serialize once per
 * object. A header object stores the batch of transfers, and the first transfer triggers a
 * one-time file header with reference, batch total and count, bank SWIFT, company name and
 * address, and file name, written before that transfer's own message. Each transfer becomes a
 * block framed by SerializePrzelew around the fields written by InternalSerializePrzelew. Text
 * fields go through LeftAndClear, which cuts a value to a length and replaces Polish letters with
 * plain ones.
 */
using System.Globalization;
using Soneta.Kadry;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.MT100;

public class MT100Serializer : FormatSwiftMt100Serializer
{
    /// <summary>
    /// Stays true until the first transfer is written and is never reset, so one instance writes
    /// one header.
    /// </summary>
    private bool _writerHeader = true;

    /// <summary>
    /// Empty until a header object arrives; the header's total and count read it, so a transfer
    /// arriving before any header gives 0 for both.
    /// </summary>
    private IEnumerable<PrzelewBase> _przelewy = [];

    /// <summary>
    /// Cut length for both lines of field 70.
    /// </summary>
    private const int MaxTitleLength = 100;

    public override Type ParametersType => typeof(MT100Parametry);

    /// <summary>
    /// The footer object is ignored; the header object only hands over the batch for the file
    /// header's total and count, and the header is written before the first transfer.
    /// </summary>
    protected override void Serialize(TextWriter writer, ParametryEksportuPrzelewów prms, object? value)
    {
        if (value is InformacjaOPrzelewach.Nagłówek naglowek)
            _przelewy = naglowek.Przelewy;

        if (value is not PrzelewBase przelew)
        {
            return;
        }

        // The header takes company data through the first transfer and is written ahead of that
        // transfer's block.
        if (_writerHeader)
        {
            WriteHeader(writer, przelew, prms);
            _writerHeader = false;
        }

        SerializePrzelew(writer, przelew, prms);
    }

    private void WriteHeader(TextWriter writer, PrzelewBase p, ParametryEksportuPrzelewów stdp)
    {
        // ParseHeader starts with a line break, and TrimStart drops it so the file opens directly
        // with :01:.
        writer.Write((ParseHeader("01") + "Referencje").TrimStart());
        // Field 02 holds the batch total and field 03 the number of transfers.
        writer.Write(ParseHeader("02") + LeftAndClear(_przelewy.Sum(x => x.Kwota.Value).ToString(CultureInfo
            .GetCultureInfo("pl-PL")), 17));
        writer.Write(ParseHeader("03") + _przelewy.Count());
        // Field 04 is the SWIFT code of the sending account.
        writer.Write(ParseHeader("04") +
                     stdp.ZRachunku.Rachunek.SWIFT);
        writer.Write(ParseHeader("05") + LeftAndClear(p.GetInstance().Config.Firma.Pieczątka.NazwaSkrócona, 35));

        // The two address lines follow field 05 as untagged continuation lines.
        writer.Write(Environment.NewLine + LeftAndClear(p.GetInstance().Config.Firma.AdresSiedziby.Linia1, 35));
        writer.Write(Environment.NewLine + LeftAndClear(p.GetInstance().Config.Firma.AdresSiedziby.Linia2, 35));
        // Only the file name of the export path is used, cut to 12 characters.
        writer.Write(ParseHeader("07") + LeftAndClear(Path.GetFileName(stdp.ExportPathName), 12));
    }

    private void InternalSerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
    {
        // Fields 20, 32A, 50, 52D and the book amount are written only when the first position's
        // document is a Platnosc; First throws when there are no positions.
        if (przelew.Pozycje.First().DokPrzelew is Platnosc platnosc)
        {
            var kwotaKsiegi = platnosc.KwotaKsiegi;
            // The reference is the employee code, or the transfer number for another subject.
            writer.Write(ParseHeader("20") + LeftAndClear((przelew.Podmiot as Pracownik)?.Kod ?? przelew.Numer.ToString(), 16));
            // The date as yyMMdd, the uppercased currency, then the amount with a comma as decimal
            // separator.
            writer.Write(ParseHeader("32A") + przelew.Data.ToString("yyMMdd") + przelew.Kwota.Symbol.ToUpper() +
                         przelew.Kwota.Value.ToString(CultureInfo.GetCultureInfo("pl-PL")));

            writer.Write(ParseHeader("50") + LeftAndClear(przelew.GetInstance().Config.Firma.Pieczątka.NazwaSkrócona,
                35));

            writer.Write(Environment.NewLine + LeftAndClear(
                przelew.GetInstance().Config.Firma.AdresSiedziby.Linia1, 35));

            writer.Write(Environment.NewLine + LeftAndClear(
                przelew.GetInstance().Config.Firma.AdresSiedziby.Linia2, 35));

            // The sending account's full NRB with dashes and spaces removed, followed by a line
            // break.
            writer.Write(ParseHeader("52D") +
                         stdp.ZRachunku.Rachunek
                         .Numer.PełnyNRB.Replace("-", string.Empty).Replace(" ", string.Empty)
                         + Environment.NewLine);

            // Prints the book amount with the pl-PL culture and no separator between symbol and
            // value.
            writer.Write(kwotaKsiegi.Symbol + kwotaKsiegi.Value.ToString(CultureInfo.GetCultureInfo("pl-PL")));
        }

        // A line of 15 spaces, then the sender and recipient account countries, with Polish
        // letters replaced but not cut.
        writer.Write(Environment.NewLine + new string(' ', 14) + " " +
                     RemovePolishCharacters(przelew.RachunekZleceniodawcy.Kraj) + " " +
                     RemovePolishCharacters(przelew.RachunekOdbiorcy.Kraj)
        );

        // When the transfer's account has a SWIFT code, field 57A carries it, cut to 11
        // characters; otherwise 57D gives the bank name and two address lines, each cut to 35.
        if (!string.IsNullOrWhiteSpace(przelew.Rachunek.Rachunek.SWIFT))
        {
            writer.Write(ParseHeader("57A") + LeftAndClear(przelew.Rachunek.Rachunek.SWIFT, 11));
        }
        else
        {
            writer.Write(ParseHeader("57D") + LeftAndClear(przelew.Rachunek.Rachunek.Bank.Nazwa, 35));
            writer.Write(Environment.NewLine);

            writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia1, 35) +
                         Environment.NewLine);

            writer.Write(LeftAndClear(przelew.Rachunek.Rachunek.Bank.Adres.Linia2, 35));
        }

        // Field 59 holds a slash and the recipient NRB without dashes or spaces, then the subject
        // name and both address lines joined by a space and cut to 35 together.
        writer.Write(ParseHeader("59") + "/" +
                     przelew.RachunekOdbiorcy.PełnyNRB.Replace("-", string.Empty)
                     .Replace(" ", string.Empty) + Environment.NewLine);

        writer.Write(LeftAndClear(przelew.Podmiot.Nazwa, 35)
                     + Environment.NewLine);

        writer.Write(LeftAndClear(przelew.Podmiot.Adres.Linia1 + " " +
                                            przelew.Podmiot.Adres.Linia2, 35));

        writer.Write(ParseHeader("70") + LeftAndClear(przelew.Tytulem1, MaxTitleLength));
        // A null Tytulem2 throws here. The second title goes on its own line.
        if (przelew.Tytulem2.Length > 0)
            writer.Write(Environment.NewLine + LeftAndClear(przelew.Tytulem2, MaxTitleLength));

        // A foreign-currency transfer supplies its own charges code; any other transfer gets OUR.
        if (przelew is PrzelewWalutowy walutowy)
        {
            writer.Write(ParseHeader("71A") + walutowy.KodOplaty);
        }
        else
        {
            writer.Write(ParseHeader("71A") + "OUR");
        }

        writer.Write(ParseHeader("72") + "00 00 00 00");
    }

    /// <summary>
    /// Builds a field tag on its own line; for example "20" gives a line break followed by :20:.
    /// </summary>
    private static string ParseHeader(string code)
        => Environment.NewLine + ":" + code + ":";

    /// <summary>
    /// Keeps the first max characters, then replaces Polish letters; a 40-character name with max
    /// 35 keeps 35, and a shorter one is kept whole. The value must not be null, since its Length
    /// is read.
    /// </summary>
    private static string LeftAndClear(string value, int max)
        => RemovePolishCharacters(value[..Math.Min(value.Length, max)]);

    /// <summary>
    /// Replaces the 18 Polish letters one pair at a time and leaves other characters as they are,
    /// so "Łódź" becomes "Lodz".
    /// </summary>
    private static string RemovePolishCharacters(string input)
    {
// Mapping of Polish characters to their equivalents
        Tuple<char, char>[] replacements =
        [
            Tuple.Create('ą', 'a'), Tuple.Create('ę', 'e'), Tuple.Create('ć', 'c'), Tuple.Create('ł', 'l'),
            Tuple.Create('ń', 'n'), Tuple.Create('ó', 'o'), Tuple.Create('ś', 's'), Tuple.Create('ż', 'z'),
            Tuple.Create('ź', 'z'), Tuple.Create('Ą', 'A'), Tuple.Create('Ę', 'E'), Tuple.Create('Ć', 'C'),
            Tuple.Create('Ł', 'L'), Tuple.Create('Ń', 'N'), Tuple.Create('Ó', 'O'), Tuple.Create('Ś', 'S'),
            Tuple.Create('Ż', 'Z'), Tuple.Create('Ź', 'Z')
        ];

        foreach (var replacement in replacements)
        {
            input = input.Replace(replacement.Item1, replacement.Item2);
        }

        return input;
    }

    /// <summary>
    /// Frames one transfer as block 1, block 2, then text block 4 with the fields, closed by two
    /// line breaks and -}.
    /// </summary>
    private void SerializePrzelew(TextWriter writer, PrzelewBase przelew, ParametryEksportuPrzelewów stdp)
    {
        // The sending account's Kierunek is padded with X to 12 characters; a longer value is not
        // cut.
        writer.Write(Environment.NewLine + "{1:F01" +
                     stdp.ZRachunku.Rachunek
                     .Numer.Kierunek.PadRight(12, 'X'));

        // The transfer number is written twice, capped at 9999 as four digits and at 999999 as
        // six; for 12345 this gives 9999 then 012345.
        writer.Write(Math.Min(przelew.Numer.Numer, 9999).ToString("D4"));
        writer.Write(Math.Min(przelew.Numer.Numer, 999999).ToString("D6") + "}");
        // The receiving SWIFT is padded with X to 12 characters, then N1} ends block 2 and {4:
        // opens the text block.
        writer.Write("{2:I100" + przelew.Rachunek.Rachunek.SWIFT.PadRight(12, 'X'));
        writer.Write("N1}{4:");

        InternalSerializePrzelew(writer, przelew, stdp);

        writer.WriteLine();
        writer.WriteLine();
        writer.Write("-}");
    }
}
