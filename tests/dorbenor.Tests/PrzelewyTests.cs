/*
 * Each test builds a fresh Demo, runs the host's "eksport" command with one serializer and a list
 * of transfer numbers, then reads back the one file it wrote and decodes it with the given code
 * page. Assertions check the file's extension, header, per-transfer blocks and trailer, or the
 * "Błąd:" line in the command output when the export refuses a transfer. Some tests first change a
 * transfer or its subject through a short session so that a particular branch of the serializer
 * runs. The static constructor registers the code-page encodings these decodings need.
 */
using System.Globalization;
using System.Text;
using Soneta.Core;
using Soneta.Kasa;
using Xunit;

namespace dorbenor.Tests;

/// <summary>The bank transfer files, written by the host's export of the demo transfers.</summary>
public class PrzelewyTests
{
    /// <summary>
    /// On .NET, Encoding.GetEncoding(1250), (437) and (28597) throw unless this provider is
    /// registered. The static constructor runs once, before any test in the class calls Eksport.
    /// </summary>
    static PrzelewyTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// Returns the command output with the written file's name appended, so EndsWith can check the
    /// extension the serializer chose. For example, "jpm" comes back as "jpm.txt". It also returns
    /// the decoded text and the raw bytes.
    /// </summary>
    private static (string Output, string Tekst, byte[] Bajty) Eksport(Demo demo, string format, string plik, string wybrane, int stronaKodowa)
    {
        var output = demo.Run("eksport", format, Path.Combine(demo.Folder, plik), $"wybrane={wybrane}");
        // Expects the demo folder to hold at most one file. If the export wrote nothing, the path
        // is null, the bytes and text are empty, and the appended name adds nothing to the output.
        var sciezka = Directory.GetFiles(demo.Folder).SingleOrDefault();
        var bajty = sciezka == null ? [] : File.ReadAllBytes(sciezka);
        return (output + Path.GetFileName(sciezka), Encoding.GetEncoding(stronaKodowa).GetString(bajty), bajty);
    }

    [Fact]
    public void JpMorgan_writes_a_payroll_row_per_transfer_between_header_and_trailer()
    {
        using var demo = new Demo();
        var kultura = CultureInfo.CurrentCulture;
        // The JP Morgan export runs under pl-PL, and the previous culture is put back before the
        // assertions.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pl-PL");

        var (output, tekst, _) = Eksport(demo, "FormatJpMorganSerializer", "jpm", "PRZ/1,PRZ/2", 1250);

        CultureInfo.CurrentCulture = kultura;

        var wiersze = tekst.Split(Environment.NewLine);
        Assert.EndsWith("jpm.txt", output);
        // The FH header carries today's date as yyyyMMdd, so the expected prefix is built at run
        // time.
        Assert.StartsWith($"FH,DORBENORGDFF,{DateTime.Today:yyyyMMdd},", wiersze[0]);
        Assert.StartsWith("TR,001,20240329,PL,,,83102010260000042270201111,,5000.00,PLN,GIR,01,PRL,19812874,,,Jan Kowalski,,,,,Polna 1,00-950 Warszawa,Warszawa,,,Wynagrodzenie za marzec 2024,", wiersze[1]);
        Assert.Contains(",Anna Nowak,,,,,Lipowa 7,30-001 Krakow,Krakow,", wiersze[2]);
        Assert.Equal("FT,2,4,9200.50", wiersze[3]);
    }

    [Fact]
    public void JpMorgan_refuses_a_transfer_to_another_subject_than_an_employee()
    {
        using var demo = new Demo();
        // The JP Morgan serializer casts the transfer's subject to Pracownik. PRZ/3 goes to a
        // Kontrahent, so the cast fails and the host prints the exception message after "Błąd:".
        Assert.Contains("Błąd: Unable to cast object of type 'Soneta.Core.Kontrahent' to type 'Soneta.Kadry.Pracownik'", Eksport(demo, "FormatJpMorganSerializer", "jpm", "PRZ/3", 1250).Output);
    }

    [Fact]
    public void MT100_writes_the_header_once_then_a_block_per_transfer()
    {
        using var demo = new Demo();

        var (output, tekst, _) = Eksport(demo, "MT100Serializer", "mt100", "PRZ/1,PRZ/2,PRZ/4,PRZ/6", 437);

        Assert.EndsWith("mt100.PLA", output);
        // ReplaceLineEndings turns the \r\n in the expected text into Environment.NewLine, so the
        // file is expected in the platform's line ending.
        Assert.StartsWith(":01:Referencje\r\n:02:10730,50\r\n:03:4\r\n:04:WBKPPLPP\r\n:05:DorbeNor Sp. z o.o.\r\nZlota 44\r\n00-120 Warszawa\r\n:07:mt100.PLA".ReplaceLineEndings(), tekst);
        // The text starts with ":01:", so splitting on it leaves an empty first piece. Exactly one
        // non-empty piece means the header appears once for all four transfers.
        Assert.Single(tekst.Split(":01:"), s => s.Length > 0);
        Assert.Contains("{1:F0110901014XXXX0001000001}{2:I100BPKOPLPWXXXXN1}{4:", tekst);
        Assert.Contains(":57A:BPKOPLPW", tekst);
        Assert.Contains(":57D:Bank Spoldzielczy w Zyrardowie", tekst);
        Assert.Contains(":70:Wynagrodzenie za marzec 2024\r\nPremia kwartalna".ReplaceLineEndings(), tekst);
        Assert.Contains(":52D:61109010140000071219812874\r\nPLN5000,00\r\n".ReplaceLineEndings(), tekst);
        Assert.Contains(":20:004", tekst);
        Assert.Contains(":20:PRZ/4", tekst);
        Assert.Contains("\r\nSlusarz Lodz Sp. z o.o.\r\nPiotrkowska 100 90-001 Lodz\r\n".ReplaceLineEndings(), tekst);
        // Splitting on a marker and subtracting one counts its occurrences. Three OUR here and one
        // SHA below cover the four transfers.
        Assert.Equal(3, tekst.Split(":71A:OUR").Length - 1);
        Assert.Contains(":71A:SHA", tekst);
    }

    [Fact]
    public void MT101_marks_split_payments_and_foreign_banks_in_Windows1250()
    {
        using var demo = new Demo();

        var (output, tekst, bajty) = Eksport(demo, "FormatMT101Serializer", "mt101", "PRZ/1,PRZ/3,PRZ/4", 1250);

        Assert.EndsWith("mt101.INT", output);
        Assert.DoesNotContain(":01:", tekst);
        // Each MT101 transfer is its own message, numbered 00001/00001, and there is no :01: file
        // header.
        Assert.Contains(":20:PRZ/1\r\n:28D:00001/00001\r\n:50L:Enova 2\r\n:50H:/61109010140000071219812874".ReplaceLineEndings(), tekst);
        Assert.Contains(":23E:OTHR/DMST\r\n:32B:PLN5000,00\r\n:57D:.//PL".ReplaceLineEndings(), tekst);
        Assert.Contains(":23E:OTHR/VAT53", tekst);
        Assert.Contains(":57D:Commerzbank\r\nKaiserplatz 1\r\n60311 Frankfurt am Main.//DE".ReplaceLineEndings(), tekst);
        Assert.Contains("10115 Berlin//DE", tekst);
        Assert.Contains("Slusarz Lodz Sp. z o.o.", tekst);
        // Checked on the raw bytes rather than the decoded text, so the result depends on the
        // encoding the serializer actually wrote.
        Assert.Contains((byte)0xFC, bajty);
    }

    [Fact]
    public void MT101_refuses_a_transfer_without_a_linked_payment()
    {
        using var demo = new Demo();
        // PRZ/5 has no linked payment, and the error names the transfer.
        Assert.Contains("Błąd: Brak zobowiązania dla PRZ/5", Eksport(demo, "FormatMT101Serializer", "mt101", "PRZ/5", 1250).Output);
    }

    [Fact]
    public void MT103_takes_the_charge_account_from_the_charge_code()
    {
        using var demo = new Demo();
        using (var session = demo.Session())
            ((Kontrahent)session.Tables[typeof(PrzelewBase)].Cast<PrzelewBase>().Single(p => p.Numer.Numer == 3).Podmiot).Nazwa = "Müller Maschinen GmbH Werkzeugbau und Service";

        var (output, tekst, _) = Eksport(demo, "FormatMT103CustomSerializer", "mt103", "PRZ/1,PRZ/2,PRZ/3,PRZ/4", 28597);

        Assert.EndsWith("mt103.INT", output);
        // The split yields a preamble plus one piece per transfer, so four transfers give 5.
        var bloki = tekst.Split(":20:");
        Assert.Equal(5, bloki.Length);
        // The charge code decides which account follows :72:. OUR and SHA blocks carry different
        // accounts, each followed by a TKDW line.
        Assert.Contains(":71A:OUR\r\n:72:61109010140000071219812874\r\nTKDW290324".ReplaceLineEndings(), bloki[1]);
        Assert.Contains(":71A:SHA\r\n:72:27114020040000300201355387\r\nTKDW290324".ReplaceLineEndings(), bloki[2]);
        Assert.Contains(":71A:BEN\r\n:72:89370400440532013000".ReplaceLineEndings(), bloki[3]);
        Assert.DoesNotContain("TKDW", bloki[3]);
        // The ß of the street name shows as '?' in the text decoded from code page 28597.
        Assert.Contains("Hauptstra?e 5", bloki[3]);
        // The name is cut to 35 characters, with ü written as u. "Muller Maschinen GmbH
        // Werkzeugbau" is 33 characters, then a space and "u" make 35.
        Assert.Contains("\r\nMuller Maschinen GmbH Werkzeugbau u\r\n".ReplaceLineEndings(), bloki[3]);
        Assert.Contains(":71A:BEN\r\n:72:10105000997603123456789123\r\nTKDW".ReplaceLineEndings(), bloki[4]);
    }

    [Fact]
    public void MT103_refuses_an_unknown_charge_code()
    {
        using var demo = new Demo();
        using (var session = demo.Session())
            session.Tables[typeof(PrzelewBase)].Cast<PrzelewBase>().First().KodOplaty = (PrzelewWalutowyKodOplaty)9;

        Assert.Contains("Błąd: KodOplaty '9' nie obsługiwany", Eksport(demo, "FormatMT103CustomSerializer", "mt103", "PRZ/1", 28597).Output);
    }

    [Fact]
    public void PekaoBiznes_refers_to_the_employee_code_or_the_transfer_number()
    {
        using var demo = new Demo();

        var (output, tekst, _) = Eksport(demo, "FormatPekaoBiznesSerializer", "pekao", "PRZ/1,PRZ/3,PRZ/6", 28597);

        Assert.EndsWith("pekao.PLA", output);
        Assert.StartsWith(":01:REF", tekst);
        Assert.Contains(":02:6300,00\r\n:03:3\r\n:04:WBKPPLPP".ReplaceLineEndings(), tekst);
        // The employee transfer PRZ/1 is referred to by the employee code 001, while PRZ/3 to a
        // Kontrahent below is referred to by its number.
        Assert.Contains("{1:F01WBKPPLPPXXXX0001100001}{2:I100BPKOPLPWXXXXN1}{4:\r\n:20:001".ReplaceLineEndings(), tekst);
        Assert.Contains("{1:F01WBKPPLPPXXXX0003100003}{2:I100COBADEFFXXXXN1}{4:\r\n:20:PRZ/3".ReplaceLineEndings(), tekst);
        Assert.Contains(":71A:OUR", tekst);
        Assert.Contains(":71A:BEN", tekst);
        // The EUR amount is followed by a padded line carrying the two country codes.
        Assert.Contains("EUR300,00\r\n               PL DE".ReplaceLineEndings(), tekst);
        Assert.EndsWith("-}", tekst);
        // Each transfer block closes with "-}". Three closings for three transfers, with the last
        // at the very end, means no trailer follows.
        Assert.Equal(3, tekst.Split("-}").Length - 1);
    }
}
