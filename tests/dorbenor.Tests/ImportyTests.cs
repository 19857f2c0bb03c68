/*
 * Tests the feature import, the organisational structure update (Aktualizuj...) and the saving and
 * deleting of attachments, each on a fresh Demo. Sheets are written with Demo.Plik and actions are
 * started through Demo.Run. Results are read back in a new session through Cecha, Struktura or
 * Zalaczniki, so they show only what the action saved.
 */
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Types;
using Xunit;

namespace dorbenor.Tests;

/// <summary>Import cechy referencyjnej, Aktualizuj... (org structure) and Zapisz i usun zalaczniki pit i imir.</summary>
public class ImportyTests
{
    private static readonly string[] Naglowek = ["Kod", "Cecha", "Data", "Wartosc"];
    private static readonly Date Od = new(2024, 3, 1);

    /// <summary>
    /// Reads the value a dated feature has on the given date. The cast requires the feature to be a
    /// HistoryFeature.
    /// </summary>
    private static object Cecha(Demo demo, string kod, string nazwa, Date data)
    {
        using var session = demo.Session();
        return ((HistoryFeature)Demo.Pracownik(session, kod).Features[nazwa])[data];
    }

    [Fact]
    public void ImportCechy_sets_dated_text_and_date_features_and_skips_bad_rows()
    {
        using var demo = new Demo();
        // The rows are a valid text value, an unknown employee code (999) and a date-typed feature
        // whose value is itself a date.
        var plik = demo.Plik("cechy.xlsx", Naglowek, ["001", "Stanowisko", "2024-03-01", "Kierownik"], ["999", "Stanowisko", "2024-03-01", "X"],
            ["002", "Data badania", "2024-02-15", "2025-02-15"]);

        var output = demo.Run(@"DorbeNor Tools\Import cechy referencyjnej", $"Plik={plik}", "TypCechy=HistorycznaCecha");

        Assert.Equal("Kierownik", Cecha(demo, "001", "Stanowisko", Od));
        // Null on the day before Od shows that the value takes effect from the row's date rather
        // than over all time.
        Assert.Null(Cecha(demo, "001", "Stanowisko", Od.AddDays(-1)));
        Assert.Equal(new Date(2025, 2, 15), Cecha(demo, "002", "Data badania", Od));
        // The unknown employee is reported with its code and date, while the other rows are still
        // saved.
        Assert.Contains("Błędy: Nie wczytano - pracownika: 999, data: 2024-03-01", output);
    }

    [Fact]
    public void ImportCechy_sets_employee_and_structure_references()
    {
        using var demo = new Demo();
        var pracownicy = demo.Plik("pracownicy.xlsx", Naglowek, ["002", "Przełożony", "2024-03-01", "001"], ["003", "Brak takiej", "2024-03-01", "001"]);
        var struktury = demo.Plik("struktury.xlsx", Naglowek, ["002", "Struktura raportowa", "2024-03-01", "IT"]);

        // TypCechy decides how the cell is resolved: here as an employee code, and in the next run
        // as an element code of the structure named by JakaStruktura.
        var output = demo.Run(@"DorbeNor Tools\Import cechy referencyjnej", $"Plik={pracownicy}", "TypCechy=HistorycznaCechaReferencyjnaPracownika");
        demo.Run(@"DorbeNor Tools\Import cechy referencyjnej", $"Plik={struktury}", "TypCechy=HistorycznaCechaReferencyjnaStruktury", "JakaStruktura=Struktura raportowa");

        Assert.Equal("001", ((Pracownik)Cecha(demo, "002", "Przełożony", Od)).Kod);
        Assert.Equal("IT", ((ElementStrukturyOrganizacyjnej)Cecha(demo, "002", "Struktura raportowa", Od)).Kod);
        // The row naming a feature that does not exist is reported with the employee's name and
        // the feature name.
        Assert.Contains("Brak cechy", output);
        Assert.Contains("Pracownik: Piotr Wiśniewski| NAZWA CECHY: Brak takiej", output);
    }

    [Fact]
    public void ImportCechy_stops_on_a_bad_date_in_the_sheet()
    {
        using var demo = new Demo();
        var plik = demo.Plik("cechy.xlsx", Naglowek, ["001", "Stanowisko", "2024-03-01", "Kierownik"], ["001", "Stanowisko", "wczoraj", "X"]);

        var output = demo.Run(@"DorbeNor Tools\Import cechy referencyjnej", $"Plik={plik}", "TypCechy=HistorycznaCecha");

        Assert.Contains("Błąd: Bład podczas wczytywania danych z pliku excela:", output);
        // The unreadable date in the second data row stops the whole import, so even the valid
        // first row is not saved.
        Assert.Null(Cecha(demo, "001", "Stanowisko", Od));
    }

    /// <summary>
    /// Flattens the structure as "parent/code:linked employee codes", joined with " | ". The root
    /// has no parent, so it shows as "/FIRMA:". For example, "001/E001:002,003" is element E001
    /// under 001 linking employees 002 and 003.
    /// </summary>
    private static string Struktura(Demo demo)
    {
        using var session = demo.Session();
        var struktura = CoreModule.GetInstance(session).StrukturyOrg.WgNazwy["Struktura raportowa"];
        return string.Join(" | ", struktura.WszystkieElementy.Select(e => $"{e.Parent?.Kod}/{e.Kod}:{string.Join(",", e.Powiązania.Select(p => ((Pracownik)p.Zrodlo).Kod))}"));
    }

    [Fact]
    public void Aktualizuj_builds_manager_elements_with_their_staff()
    {
        using var demo = new Demo();
        // The rows place 002 and 003 under manager 001 and 004 under 002, then give an unknown
        // employee (999) and an unknown manager (100).
        var plik = demo.Plik("struktura.xlsx", ["Pracownik", "Nazwa", "Kierownik"], ["002", "", "001"], ["003", "", "001"], ["004", "", "002"],
            ["999", "", "001"], ["001", "", "100"]);

        var output = demo.Run("Aktualizuj...", $"Plik={plik}", "Struktura=Struktura raportowa", "Definicja=Dział");

        Assert.Contains("Aktualizuj...: Zaktualizowano strukturę", output);
        // Each manager gets an element under the root with its own code, linked to the manager,
        // and a child "E" + code linked to its staff. The element IT already in the structure is
        // kept. Rows with unknown codes are only reported.
        Assert.Equal("/FIRMA: | FIRMA/IT: | FIRMA/001:001 | 001/E001:002,003 | FIRMA/002:002 | 002/E002:004", Struktura(demo));
        Assert.Contains("Nie znaleziono pracownika o kodzie\t999", output);
        Assert.Contains("Nie znaleziono kierownika o kodzie\t100", output);
    }

    [Fact]
    public void Aktualizuj_moves_an_employee_and_can_clear_the_structure_first()
    {
        using var demo = new Demo();
        demo.Run("Aktualizuj...", $"Plik={demo.Plik("a.xlsx", ["P", "N", "K"], ["002", "", "001"], ["003", "", "001"])}", "Struktura=Struktura raportowa", "Definicja=Dział");

        demo.Run("Aktualizuj...", $"Plik={demo.Plik("b.xlsx", ["P", "N", "K"], ["003", "", "002"])}", "Struktura=Struktura raportowa", "Definicja=Dział");
        // 003 moves from E001 to E002, and E002 is created on the way. 002 stays in E001 while
        // also being linked in its own manager element.
        Assert.Equal("/FIRMA: | FIRMA/IT: | FIRMA/001:001 | 001/E001:002 | FIRMA/002:002 | 002/E002:003", Struktura(demo));

        demo.Run("Aktualizuj...", $"Plik={demo.Plik("c.xlsx", ["P", "N", "K"], ["004", "", "003"])}", "Struktura=Struktura raportowa", "Definicja=Dział",
            "WyczyscPrzedAktualizacja=true");
        // With clearing turned on, every earlier element, IT included, is removed before the sheet
        // is applied.
        Assert.Equal("/FIRMA: | FIRMA/003:003 | 003/E003:004", Struktura(demo));
    }

    [Fact]
    public void Aktualizuj_reads_a_sheet_held_open_and_gives_a_manager_element_without_staff_a_new_pair()
    {
        using var demo = new Demo();
        using (var session = demo.Session())
        {
            var struktura = CoreModule.GetInstance(session).StrukturyOrg.WgNazwy["Struktura raportowa"];
            // A manager element with code 001 and no staff exists before the run.
            session.AddRow(new ElementStrukturyOrganizacyjnej(struktura.Root) { Kod = "001", Nazwa = "001" });
            session.Save();
        }
        var plik = demo.Plik("struktura.xlsx", ["P", "N", "K"], ["002", "", "001"]);
        // The sheet stays open through this handle, so the action has to read a file that another
        // handle holds open.
        using var otwarty = new FileStream(plik, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        var output = demo.Run("Aktualizuj...", $"Plik={plik}", "Struktura=Struktura raportowa", "Definicja=Dział");

        Assert.Contains("Aktualizuj...: Zaktualizowano strukturę", output);
        // The existing element 001 without staff is left as it is, and a new 001 element with its
        // E001 child is added next to it.
        Assert.Equal("/FIRMA: | FIRMA/IT: | FIRMA/001: | FIRMA/001:001 | 001/E001:002", Struktura(demo));
    }

    [Theory]
    [InlineData("", "Nie wybrano pliku")]
    [InlineData("struktura.csv", "Niepoprawne rozszerzenie pliku")]
    public void Aktualizuj_answers_a_missing_or_wrong_file(string plik, string odpowiedz)
    {
        using var demo = new Demo();
        // An empty path and a non-.xlsx extension each give an answer prefixed with the action
        // name, not an error.
        Assert.Contains($"Aktualizuj...: {odpowiedz}", demo.Run("Aktualizuj...", $"Plik={plik}"));
    }

    private static string[] Zalaczniki(Demo demo)
    {
        using var session = demo.Session();
        // Lists every attachment in the database as "parent: name".
        return BusinessModule.GetInstance(session).Attachments.Select(a => $"{a.Parent}: {a.Name}").ToArray();
    }

    [Fact]
    public void ZapiszIUsun_saves_the_attachments_and_deletes_those_with_full_access()
    {
        using var demo = new Demo();

        var output = demo.Run(@"DorbeNor Tools\Zapisz i usun zalaczniki pit i imir", "Haslo=HASLO_PLACEHOLDER", "TypDeklaracjiDoUsuniecia=PIT11",
            "Date=2024-06-30", $"Sciezka={demo.Folder}");

        // Every PIT-11 attachment is saved under "surname name (code) - attachment name". Ordinal
        // ordering keeps the expected order independent of culture.
        Assert.Equal(["Kowalski Jan (001) - KOREKTA PIT-11 2024 korekta.pdf", "Kowalski Jan (001) - PIT-11 2024.pdf", "Nowak Anna (002) - PIT-11 2024.pdf"],
            Directory.GetFiles(demo.Folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        Assert.Equal("PIT11/1: Jan Kowalski", File.ReadAllText(Path.Combine(demo.Folder, "Kowalski Jan (001) - PIT-11 2024.pdf")));
        // Only the PIT-11 attachment whose deletion was refused remains, next to the IMIR one, and
        // the log names that employee.
        Assert.Equal(["PIT11/3: PIT-11 2024.pdf", "IMIR/1: IMIR 2024.pdf"], Zalaczniki(demo));
        Assert.Contains("LOG ZAPISZ I USUN: Nie usuniety zalacznik dla Nowak Anna (002)", output);
    }

    [Fact]
    public void ZapiszIUsun_refuses_a_wrong_password()
    {
        using var demo = new Demo();

        var output = demo.Run(@"DorbeNor Tools\Zapisz i usun zalaczniki pit i imir", "Haslo=haslo", "TypDeklaracjiDoUsuniecia=IMIR",
            "Date=2024-06-30", $"Sciezka={demo.Folder}");

        Assert.Contains("Błąd: NIE PRAWIDLOWE HASLO", output);
        // A wrong password saves no files and leaves all four attachments in place.
        Assert.Empty(Directory.GetFiles(demo.Folder));
        Assert.Equal(4, Zalaczniki(demo).Length);
    }
}
