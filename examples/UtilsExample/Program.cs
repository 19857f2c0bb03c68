/*
 * Shows the utility library in three steps: writes two Osoba records to a CSV file in the temp
 * folder and reads them back, keeps settings in the host configuration tree through Ustawienia,
 * then prints the results of string extension methods. The column names, order and Pensja format
 * come from the CsvColumn attributes on Osoba. The second Ustawienia instance only reads, over the
 * same session and node names as the first.
 */
using DorbeNor.Utils.Core.Parsers.Csv;
using DorbeNor.Utils.Enova;
using DorbeNor.Utils.ExtensionMethods;
using Soneta.Business;
using Soneta.Business.App;

// CSV: write a few records and read them back.
var plik = Path.Combine(Path.GetTempPath(), "dorbenor-pracownicy.csv");
using (var writer = new CsvWriter(plik))
{
    writer.WriteRow(new Osoba { Kod = "001", Nazwisko = "Kowalski", Pensja = 5000.5m });
    writer.WriteRow(new Osoba { Kod = "002", Nazwisko = "Nowak", Pensja = 4200m });
}
using (var reader = new CsvReader(plik) { Header = HeaderBehavior.Ignore })
{
    // Each row prints its line number, its cells and column 2 parsed as decimal.
    foreach (var row in reader)
        Console.WriteLine($"wiersz {row.LineNumber}: {string.Join(" | ", row)} (pensja {row.Get<decimal>(2)})");
}

// Settings in the host's configuration tree.
using var session = new Login(new Database(), "Administrator").CreateSession(false, false);
var ustawienia = new Ustawienia(session) { Folder = @"C:\Eksport", Format = Format.MT103, Dni = 14 };
var odczyt = new Ustawienia(session);
Console.WriteLine($"ustawienia: Folder={odczyt.Folder}, Format={odczyt.Format}, Dni={odczyt.Dni}");
session.Save();

// String helpers.
Console.WriteLine("[ID:42]".FindBetween("[ID:", "]"));
Console.WriteLine("abcdef".Right(3) + " " + "ab".PadCenter(6, '*') + " " + "Raport.pdf".TrimSuffix(".pdf"));
Console.WriteLine("a-b_c".ReplaceWithLast("-", "_", " ") + " | " + string.Join(",", "1;;2;3".Separate(";")));

internal class Osoba
{
    [CsvColumn("Kod", 0)] public string Kod { get; set; } = "";
    [CsvColumn("Nazwisko", 1)] public string Nazwisko { get; set; } = "";
    [CsvColumn("Pensja", 2, Format = "0.00")] public decimal Pensja { get; set; }
}

internal enum Format { MT100, MT103 }

/// <summary>
/// Every property reads and writes one named value, and GetValue falls back to its default: empty
/// folder, MT100, 7 days.
/// </summary>
internal class Ustawienia(ISessionable session) : EnovaConfig(session, "DorbeNor", "Przelewy")
{
    public string Folder { get => GetValue(nameof(Folder), ""); set => SetValue(nameof(Folder), value); }
    public Format Format { get => GetValue(nameof(Format), Format.MT100); set => SetValue(nameof(Format), value); }
    public int Dni { get => GetValue(nameof(Dni), 7); set => SetValue(nameof(Dni), value); }
}
