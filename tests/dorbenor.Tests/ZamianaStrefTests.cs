/*
 * The tests enter time zones for demo employees with the host's "strefa" command, run one of the
 * DorbeNor Tools conversion actions for the period ending 2024-03-31, and read the resulting zones
 * back per day. For overtime, the NDO time or days not taken as ONG are paid out as NP (NP_ for
 * NORLADOR), converting the latest zones first and splitting a zone when only part of it is due.
 * For private exits, WP time not worked off as OWP becomes ZWP, split the same way. Other cases
 * cover zones marked DoPrzeniesienia, an open WSO, an employment ending inside the period, and the
 * EVNEVIO variant's day and time cases.
 */
using Soneta.Types;
using Xunit;

namespace dorbenor.Tests;

/// <summary>The overtime and private-exit conversions, on zones entered with the host's strefa command.</summary>
public class ZamianaStrefTests
{
    /// <summary>
    /// A day of March 2024, the month every test settles.
    /// </summary>
    private static Date Marca(int dzien) => new(2024, 3, dzien);

    /// <summary>
    /// Enters 2:00 and 3:00 of NDO and 1:00 taken as ONG, so 5:00 − 1:00 = 4:00 is left to pay.
    /// </summary>
    private static Demo Nadgodziny(string kod)
    {
        var demo = new Demo();
        demo.Run("strefa", kod, "2024-03-05", "NDO", "16:00", "2:00", "NDOCzas=2:00");
        demo.Run("strefa", kod, "2024-03-12", "NDO", "16:00", "3:00", "NDOCzas=3:00");
        demo.Run("strefa", kod, "2024-03-20", "ONG", "8:00", "1:00", "NDOCzas=1:00");
        return demo;
    }

    /// <summary>
    /// Enters 2:00 and 1:00 of WP and 0:30 worked off as OWP, so 3:00 − 0:30 = 2:30 is left to
    /// convert.
    /// </summary>
    private static Demo Wyjscia(string kod)
    {
        var demo = new Demo();
        demo.Run("strefa", kod, "2024-03-05", "WP", "10:00", "2:00", "OdGodziny=10:00");
        demo.Run("strefa", kod, "2024-03-12", "WP", "12:00", "1:00", "OdGodziny=12:00");
        demo.Run("strefa", kod, "2024-03-20", "OWP", "16:00", "0:30", "OdGodziny=16:00");
        return demo;
    }

    [Theory]
    [InlineData(@"DorbeNor Tools\Zmiana stref - nadgodziny", "NP")]
    [InlineData(@"DorbeNor Tools\NORLADOR\Zmiana stref - nadgodziny", "NP_")]
    [InlineData(@"DorbeNor Tools\EVNEVIO\Zmiana nadgodziny", "NP")]
    public void Nadgodziny_pay_out_what_was_not_taken_latest_day_first(string akcja, string platne)
    {
        using var demo = Nadgodziny("001");

        var output = demo.Run(akcja, "Data=2024-03-31", "wybrane=001");

        Assert.Contains("Nadgodziny do zmiany na płatne: 4:00", output);
        // Latest first: the 12th's 3:00 is paid whole. The remaining 1:00 is taken from the end of
        // the 5th's 16:00–18:00 zone, which leaves NDO 16:00 1:00 and adds a paid 17:00 1:00.
        Assert.Equal($"{platne} 16:00 3:00", demo.Strefy("001", Marca(12)));
        Assert.Equal($"NDO 16:00 1:00; {platne} 17:00 1:00", demo.Strefy("001", Marca(5)));
        Assert.Contains("Progress: -1", output);
    }

    [Theory]
    [InlineData(@"DorbeNor Tools\Zmiana stref - wyjscie prywatne")]
    [InlineData(@"DorbeNor Tools\NORLADOR\Zmiana stref - wyjscie prywatne")]
    public void WyjsciePrywatne_turns_what_was_not_worked_off_into_ZWP_latest_first(string akcja)
    {
        using var demo = Wyjscia("001");

        var output = demo.Run(akcja, "Data=2024-03-31", "wybrane=001");

        // The 12th's 1:00 turns whole into ZWP 12:00. The remaining 1:30 comes from the end of the
        // 5th's 10:00–12:00 WP, leaving WP 0:30 at 10:00 and ZWP 1:30 from 10:30.
        Assert.Contains("Wyjścia prywatne do zmiany na strefę zmniejszającą czas pracy: 2:30", output);
        Assert.Equal("ZWP 12:00 1:00", demo.Strefy("001", Marca(12)));
        using var session = demo.Session();
        var strefy = Demo.Pracownik(session, "001").DniPracy[Marca(5)].Strefy.ToList();
        Assert.Equal(["WP 0:30 10:00", "ZWP 1:30 10:30"], strefy.Select(s => $"{s.Definicja.Kod} {s.Czas} {s.Features.GetTime("OdGodziny")}"));
        // The split-off ZWP zone carries the WeekSignOff and WyjciePrywatneZmienione flags.
        Assert.True(strefy[1].Features.GetBool("WeekSignOff"));
        Assert.True(strefy[1].Features.GetBool("WyjciePrywatneZmienione"));
    }

    [Theory]
    [InlineData(@"DorbeNor Tools\Zmiana stref - wyjscie prywatne")]
    [InlineData(@"DorbeNor Tools\NORLADOR\Zmiana stref - wyjscie prywatne")]
    public void WyjsciePrywatne_converts_no_more_than_the_balance_on_a_day_with_two_WP_zones(string akcja)
    {
        using var demo = new Demo();
        // Two 1:00 WP zones on one day and 0:30 worked off give a balance of 1:30. The later 14:00
        // zone converts whole, then only 0:30 of the 10:00 zone, so no more than 1:30 becomes ZWP.
        demo.Run("strefa", "001", "2024-03-05", "WP", "10:00", "1:00", "OdGodziny=10:00");
        demo.Run("strefa", "001", "2024-03-05", "WP", "14:00", "1:00", "OdGodziny=14:00");
        demo.Run("strefa", "001", "2024-03-20", "OWP", "16:00", "0:30", "OdGodziny=16:00");

        demo.Run(akcja, "Data=2024-03-31", "wybrane=001");

        using var session = demo.Session();
        var strefy = Demo.Pracownik(session, "001").DniPracy[Marca(5)].Strefy.OrderBy(s => s.Features.GetTime("OdGodziny"));
        Assert.Equal(["WP 0:30 10:00", "ZWP 0:30 10:30", "ZWP 1:00 14:00"], strefy.Select(s => $"{s.Definicja.Kod} {s.Czas} {s.Features.GetTime("OdGodziny")}"));
    }

    [Fact]
    public void Norlador_wyjscie_prywatne_converts_nothing_when_more_was_worked_off()
    {
        using var demo = new Demo();
        demo.Run("strefa", "001", "2024-03-05", "WP", "10:00", "1:00", "OdGodziny=10:00");
        // 2:00 worked off against 1:00 of WP leaves nothing to convert, so the WP zone stays as
        // entered.
        demo.Run("strefa", "001", "2024-03-20", "OWP", "16:00", "2:00", "OdGodziny=16:00");

        demo.Run(@"DorbeNor Tools\NORLADOR\Zmiana stref - wyjscie prywatne", "Data=2024-03-31", "wybrane=001");

        Assert.Equal("WP 10:00 1:00", demo.Strefy("001", Marca(5)));
    }

    [Theory]
    [InlineData(@"DorbeNor Tools\Zmiana stref - nadgodziny")]
    [InlineData(@"DorbeNor Tools\Zmiana stref - wyjscie prywatne")]
    public void An_open_WSO_in_the_period_leaves_the_employee_unchanged(string akcja)
    {
        // In the demo data employee 004 has an open WSO covering March. Both actions report it and
        // leave the 004 NDO and WP zones untouched.
        using var demo = Nadgodziny("004");
        demo.Run("strefa", "004", "2024-03-06", "WP", "10:00", "1:00", "OdGodziny=10:00");

        var output = demo.Run(akcja, "Data=2024-03-31", "wybrane=004");

        Assert.Contains(" - WSO numer WSO/1 z dnia 2024-03-10 za okres 2024-03-01..2024-03-31", output);
        Assert.Equal("NDO 16:00 2:00", demo.Strefy("004", Marca(5)));
        Assert.Equal("WP 10:00 1:00", demo.Strefy("004", Marca(6)));
    }

    [Fact]
    public void Nadgodziny_leave_out_zones_marked_DoPrzeniesienia()
    {
        using var demo = Nadgodziny("001");
        // The marked 2:00 zone on the 14th is not counted, so 2:00 + 3:00 = 5:00 is to be taken,
        // and that zone stays NDO.
        demo.Run("strefa", "001", "2024-03-14", "NDO", "16:00", "2:00", "NDOCzas=2:00", "DoPrzeniesienia=true");

        var output = demo.Run(@"DorbeNor Tools\Zmiana stref - nadgodziny", "Data=2024-03-31", "wybrane=001");

        Assert.Contains("Nadgodziny do odebrania: 5:00", output);
        Assert.Equal("NDO 16:00 2:00", demo.Strefy("001", Marca(14)));
    }

    [Fact]
    public void Nadgodziny_convert_days_in_the_DayOfWeek_order_before_the_dates()
    {
        using var demo = new Demo();
        // One day was taken as ONG, so one of the two NDO days is paid. Monday the 4th is
        // converted and Saturday the 9th stays, though the 9th is later, so day-of-week order
        // comes before date order here.
        demo.Run("strefa", "001", "2024-03-09", "NDO", "8:00", "8:00", "NDODni=1");
        demo.Run("strefa", "001", "2024-03-04", "NDO", "8:00", "8:00", "NDODni=1");
        demo.Run("strefa", "001", "2024-03-22", "ONG", "8:00", "8:00", "NDODni=1");

        var output = demo.Run(@"DorbeNor Tools\Zmiana stref - nadgodziny", "Data=2024-03-31", "wybrane=001");

        Assert.Contains("Dni do zmiany na płatne: 1", output);
        Assert.Equal("NP 8:00 8:00", demo.Strefy("001", Marca(4)));
        Assert.Equal("NDO 8:00 8:00", demo.Strefy("001", Marca(9)));
    }

    [Theory]
    [InlineData(@"DorbeNor Tools\Zmiana stref - nadgodziny", "NP")]
    [InlineData(@"DorbeNor Tools\NORLADOR\Zmiana stref - nadgodziny", "NP_")]
    public void Nadgodziny_pay_no_more_of_a_zone_with_days_than_remains(string akcja, string platne)
    {
        using var demo = new Demo();
        // Employee 001 has one day and 3:00 of NDO, and one day and 2:00 taken as ONG. Only 1:00
        // remains, so the last hour of the 8:00–18:00 zone is paid. Employee 002 took 3:00 against
        // 2:00, so its zone is unchanged.
        demo.Run("strefa", "001", "2024-03-11", "NDO", "8:00", "10:00", "NDODni=1", "NDOCzas=3:00");
        demo.Run("strefa", "001", "2024-03-25", "ONG", "8:00", "8:00", "NDODni=1", "NDOCzas=2:00");
        demo.Run("strefa", "002", "2024-03-11", "NDO", "8:00", "10:00", "NDODni=1", "NDOCzas=2:00");
        demo.Run("strefa", "002", "2024-03-25", "ONG", "8:00", "8:00", "NDODni=1", "NDOCzas=3:00");

        demo.Run(akcja, "Data=2024-03-31", "wybrane=001,002");

        Assert.Equal($"NDO 8:00 9:00; {platne} 17:00 1:00", demo.Strefy("001", Marca(11)));
        Assert.Equal("NDO 8:00 10:00", demo.Strefy("002", Marca(11)));
    }

    [Fact]
    public void Norlador_nadgodziny_end_the_period_with_the_employment()
    {
        using var demo = new Demo();
        // The output shows 003's period ending on 2024-03-20. The 19th's zone is paid as NP_,
        // while the 25th falls outside the period and stays NDO.
        demo.Run("strefa", "003", "2024-03-19", "NDO", "16:00", "1:00", "NDOCzas=1:00");
        demo.Run("strefa", "003", "2024-03-25", "NDO", "16:00", "3:00", "NDOCzas=3:00");

        var output = demo.Run(@"DorbeNor Tools\NORLADOR\Zmiana stref - nadgodziny", "Data=2024-03-31", "wybrane=003");

        Assert.Contains("Okres rozliczeniowy: 2024-03-01..2024-03-20", output);
        Assert.Equal("NP_ 16:00 1:00", demo.Strefy("003", Marca(19)));
        Assert.Equal("NDO 16:00 3:00", demo.Strefy("003", Marca(25)));
    }

    [Fact]
    public void Evnevio_splits_days_and_time_by_the_cases_of_ZmienNadgodziny()
    {
        // The setup mixes zones with days only, time only, and both, some on days that also have a
        // PN zone, across three employees. The results show time-only and day-only NDO paid whole.
        // 001's mixed zone on the 11th is split into a paid 8:00 day, a kept 1:00 and a paid 1:00.
        // For 002 the 2:00 of time taken leaves its 2:00 NDO in place. For 003 the day taken on
        // the 14th keeps the 13th's 8:00, and only its 2:00 is paid.
        using var demo = new Demo();
        demo.Run("strefa", "001", "2024-03-04", "NDO", "8:00", "8:00", "NDODni=1");
        demo.Run("strefa", "001", "2024-03-11", "NDO", "8:00", "10:00", "NDODni=1", "NDOCzas=2:00");
        demo.Run("strefa", "001", "2024-03-11", "PN", "6:00", "2:00");
        demo.Run("strefa", "001", "2024-03-18", "NDO", "8:00", "10:00", "NDOCzas=3:00");
        demo.Run("strefa", "001", "2024-03-25", "ONG", "8:00", "1:00", "NDOCzas=1:00");
        demo.Run("strefa", "002", "2024-03-11", "NDO", "8:00", "10:00", "NDODni=1", "NDOCzas=2:00");
        demo.Run("strefa", "002", "2024-03-11", "PN", "6:00", "2:00");
        demo.Run("strefa", "002", "2024-03-25", "ONG", "8:00", "2:00", "NDOCzas=2:00");
        demo.Run("strefa", "003", "2024-03-13", "NDO", "8:00", "10:00", "NDODni=1", "NDOCzas=2:00");
        demo.Run("strefa", "003", "2024-03-14", "ONG", "8:00", "8:00", "NDODni=1");

        demo.Run(@"DorbeNor Tools\EVNEVIO\Zmiana nadgodziny", "Data=2024-03-31", "wybrane=001,002,003");

        Assert.Equal("NP 8:00 10:00", demo.Strefy("001", Marca(18)));
        Assert.Equal("PN 6:00 2:00; NP 8:00 8:00; NDO 16:00 1:00; NP 17:00 1:00", demo.Strefy("001", Marca(11)));
        Assert.Equal("NP 8:00 8:00", demo.Strefy("001", Marca(4)));
        Assert.Equal("PN 6:00 2:00; NP 8:00 8:00; NDO 16:00 2:00", demo.Strefy("002", Marca(11)));
        Assert.Equal("NDO 8:00 8:00; NP 16:00 2:00", demo.Strefy("003", Marca(13)));
    }
}
