/*
 * Tests the work-day, overtime, start-hour and LB-removal actions through the host, checking the
 * zones that end up on each day. Earlier zones are set up with the host's "strefa" command. Each
 * check reads the state afresh through Demo.Strefy or the plan days.
 */
using Soneta.Types;
using Xunit;

namespace dorbenor.Tests;

/// <summary>Import dni pracy, Import nadgodzin, Ustaw godzine rozpoczecia pracy and Usuń strefe LB, run from the host.</summary>
public class KalendarzTests
{
    private static readonly string[] Naglowek = ["Kod", "Data", "Od", "Czas"];
    /// <summary>
    /// Builds a day of March 2024. The 2nd and 3rd of that month are a weekend and the 9th is a
    /// Saturday, which several cases rely on.
    /// </summary>
    private static Date Marca(int dzien) => new(2024, 3, dzien);

    [Fact]
    public void ImportDniPracy_splits_the_imported_time_around_the_break()
    {
        using var demo = new Demo();
        var plik = demo.Plik("dni.xlsx", Naglowek, ["001", "2024-03-05", "08:00", "8:00"]);

        demo.Run(@"DorbeNor Tools\Import dni pracy", $"Plik={plik}");

        // The 8:00 imported from 08:00 is split into two 4:00 PN zones around a 0:30 LB at 12:00.
        // The break is added on top of the time, so the day ends at 16:30.
        Assert.Equal("PN 8:00 4:00; LB 12:00 0:30; PN 12:30 4:00", demo.Strefy("001", Marca(5)));
    }

    [Fact]
    public void ImportDniPracy_rebuilds_only_plain_days_and_skips_absences_and_unknown_codes()
    {
        using var demo = new Demo();
        demo.Run("strefa", "001", "2024-03-06", "PN", "9:00", "6:00");
        demo.Run("strefa", "001", "2024-03-07", "CP", "16:00", "1:00");
        // The rows are an empty start for 002, a day of 001 that already has a plain PN zone, a
        // day of 001 with a CP zone, an absence day of 003 and an unknown code.
        var plik = demo.Plik("dni.xlsx", Naglowek, ["002", "2024-03-05", "", "8:00"], ["001", "2024-03-06", "10:00", "6:00"],
            ["001", "2024-03-07", "08:00", "8:00"], ["003", "2024-03-11", "08:00", "8:00"], ["999", "2024-03-05", "08:00", "8:00"]);

        var output = demo.Run(@"DorbeNor Tools\Import dni pracy", $"Plik={plik}");

        // With an empty start, 002's day is built from 7:00.
        Assert.Equal("PN 7:00 4:00; LB 11:00 0:30; PN 11:30 4:00", demo.Strefy("002", Marca(5)));
        // The 6:00 is split 3:00 + 3:00 around the break, and the replaced 9:00 PN zone is logged
        // as removed.
        Assert.Equal("PN 10:00 3:00; LB 13:00 0:30; PN 13:30 3:00", demo.Strefy("001", Marca(6)));
        Assert.Contains("Usunieto strefe;Kowalski Jan (001);2024-03-06;9:00;6:00;PN", output);
        // A day holding a zone other than PN and LB is left unchanged and reported.
        Assert.Equal("CP 16:00 1:00", demo.Strefy("001", Marca(7)));
        Assert.Contains("2024-03-07 jest inna strefa niz PN i LB", output);
        Assert.Contains("U pracownika o kodzie: 003, w dniu 2024-03-11 jest nieobecnosc", output);
        Assert.Equal("", demo.Strefy("003", Marca(11)));
        Assert.Contains("Brak pracownika o kodzie 999 w programie!", output);
    }

    [Fact]
    public void ImportNadgodzin_puts_the_overtime_on_the_first_working_day_after_copying_the_plan()
    {
        using var demo = new Demo();
        // The Czas values include 0:75, whose minutes cannot be read as time, and 0:00, which is
        // expected not to be imported.
        var plik = demo.Plik("nadgodziny.xlsx", ["Kod", "Od", "Do", "Czas"], ["001", "2024-03-02", "2024-03-10", "2:30"],
            ["002", "2024-03-02", "2024-03-10", "1:15"], ["003", "2024-03-02", "2024-03-10", "0:75"], ["004", "2024-03-02", "2024-03-10", "0:00"]);

        var output = demo.Run(@"DorbeNor Tools\Import nadgodzin", $"Plik={plik}");

        // The range starts on a Saturday, so the overtime lands on Monday the 4th. It is a CP zone
        // from 0:00, next to the plan's zones copied into the work day.
        Assert.Equal("CP 0:00 2:30; PN 8:00 4:00; LB 12:00 0:30; PN 12:30 4:00", demo.Strefy("001", Marca(4)));
        Assert.Equal("CP 0:00 1:15; PN 7:00 4:00; LB 11:00 0:30; PN 11:30 4:00", demo.Strefy("002", Marca(4)));
        Assert.Contains("U pracownika o kodzie: 003, wartość czasu jest niepoprawina", output);
        Assert.Contains("U pracownika o kodzie: 004, nadgodziny nie zostały zaimportowane", output);
        Assert.Equal("", demo.Strefy("004", Marca(4)));
        Assert.Contains("Zakończono wczytywanie danych", output);
    }

    [Fact]
    public void ImportNadgodzin_reads_an_xls_sheet_too()
    {
        using var demo = new Demo();
        var plik = Path.Combine(demo.Folder, "nadgodziny.xls");
        // The .xls sheet is a fixture copied from the Dane folder beside the test binaries.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Dane", "nadgodziny.xls"), plik);

        demo.Run(@"DorbeNor Tools\Import nadgodzin", $"Plik={plik}");

        Assert.Equal("CP 0:00 2:30; PN 8:00 4:00; LB 12:00 0:30; PN 12:30 4:00", demo.Strefy("001", Marca(4)));
    }

    [Fact]
    public void ImportNadgodzin_saves_nothing_of_a_file_with_a_failing_row()
    {
        using var demo = new Demo();
        var plik = demo.Plik("nadgodziny.xlsx", ["Kod", "Od", "Do", "Czas"], ["001", "2024-03-02", "2024-03-10", "2:30"],
            ["", "2024-03-02", "2024-03-10", "1:00"], ["999", "2024-03-02", "2024-03-10", "1:00"]);

        var output = demo.Run(@"DorbeNor Tools\Import nadgodzin", $"Plik={plik}");

        // The failure on the row with code 999 is reported as row 3.
        Assert.Contains("Błąd w wierszu 3. Szczegóły Brak pracownika o kodzie 999 w programie!", output);
        Assert.Contains("Dane nie zostały zapisane", output);
        // One failing row makes the whole file roll back, so even 001's valid overtime is missing.
        Assert.Equal("", demo.Strefy("001", Marca(4)));
    }

    [Theory]
    [InlineData("", "Nie wybrano pliku")]
    [InlineData("nadgodziny.csv", "Nie poprawne rozszeżenie pliku")]
    public void ImportNadgodzin_answers_a_missing_or_wrong_file(string plik, string odpowiedz)
    {
        using var demo = new Demo();
        // These answers are prefixed with the full action path, and their wording differs from the
        // structure update's.
        Assert.Contains($@"DorbeNor Tools\Import nadgodzin: {odpowiedz}", demo.Run(@"DorbeNor Tools\Import nadgodzin", $"Plik={plik}"));
    }

    [Fact]
    public void UstawGodzine_rebuilds_the_work_zones_from_the_new_start()
    {
        using var demo = new Demo();
        demo.Run("strefa", "001", "2024-03-05", "PN", "8:00", "8:00");
        demo.Run("strefa", "001", "2024-03-05", "CP", "16:00", "1:00");
        var plik = demo.Plik("godziny.xlsx", ["Kod", "Data", "Od"], ["001", "2024-03-05", "07:00"], ["003", "2024-03-05", "07:00"],
            ["001", "2024-03-09", "07:00"]);

        var output = demo.Run(@"DorbeNor Tools\Ustaw godzine rozpoczecia pracy", $"Plik={plik}");

        // The PN time is rebuilt from 7:00 around the break, while the CP zone stays where it was.
        Assert.Equal("PN 7:00 4:00; LB 11:00 0:30; PN 11:30 4:00; CP 16:00 1:00", demo.Strefy("001", Marca(5)));
        Assert.Equal("PN 7:00 4:00", demo.Strefy("003", Marca(5)));
        // A Saturday is reported as not a work day.
        Assert.Contains("Data: 2024-03-09 - Dzien nie jest dniem pracy", output);
    }

    [Fact]
    public void UsunLb_leaves_one_PN_zone_over_the_whole_day()
    {
        using var demo = new Demo();
        demo.Run("strefa", "002", "2024-03-07", "PN", "7:00", "8:00");

        // "wybrane" selects employees and "Okres" gives the date range, both ends included.
        var output = demo.Run(@"DorbeNor Tools\Usuń strefe LB", "wybrane=002,004", "Okres=2024-03-01..2024-03-09");

        using var session = demo.Session();
        string Plan(string kod, int dzien) => string.Join("; ", Demo.Pracownik(session, kod).DniPlanu[Marca(dzien)].Strefy.Select(s => $"{s.Definicja.Kod} {s.OdGodziny} {s.Czas}"));
        Assert.Equal("PN 8:00 8:00", Plan("002", 1));
        // The plan's PN–LB–PN day becomes one PN zone that keeps the first start and the sum of
        // the two PN times: 7:00 with 4:00 + 4:00 = 8:00. The 0:30 break is dropped.
        Assert.Equal("PN 7:00 8:00", Plan("002", 4));
        // A plan day whose work day already exists stays unchanged and is reported.
        Assert.Equal("PN 7:00 4:00; LB 11:00 0:30; PN 11:30 4:00", Plan("002", 7));
        Assert.Equal("PN 8:00 8:00", Plan("004", 7));
        Assert.Contains("W dniu 2024-03-07 dzien planu nie zosta zmieniony, dzien pracy jest stworzony", output);
        Assert.Contains("W dniu 2024-03-09 dzien planu nie zosta zmieniony, dzien pracy nie jest dniem pracy", output);
    }

    [Fact]
    public void UsunLb_skips_hourly_absences_and_days_without_a_break()
    {
        using var demo = new Demo();

        var output = demo.Run(@"DorbeNor Tools\Usuń strefe LB", "wybrane=003", "Okres=2024-03-11..2024-03-12");

        Assert.Contains("W dniu 2024-03-11 na dniu kalendarza nie ma strefy LB", output);
        Assert.Contains("W dniu 2024-03-12 jest nieobecnosc godzinowa, dzien planu nie został zmieniony", output);
        using var session = demo.Session();
        // The day with an hourly absence leaves no plan day for that date.
        Assert.Null(Demo.Pracownik(session, "003").DniPlanu[Marca(12)]);
    }
}
