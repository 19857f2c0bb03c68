/*
 * Builds a new in-memory database with a demo company through one session opened as Kadrowa.
 * Create adds zone and day definitions first, because the calendars built by Kalendarz and the
 * days filled by Dzien refer to them. It then adds employees through Pracownik, feature
 * definitions, an org structure, the company stamp, payroll lists with payslips, transfers through
 * Przelewy, declarations through Deklaracje and WSO workflows. Each helper receives the session
 * and the rows it needs, and everything added is saved once at the end.
 */
using dorbenor.tools.Tools;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Deklaracje;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Kasa;
using Soneta.Place;
using Soneta.Types;
using Soneta.Workflow;

namespace EnovaHost;

/// <summary>
/// The demo company: employees with calendars for March 2024, zone and day definitions, an org structure, payroll lists
/// with payslips, bank registers and transfers, PIT-11 and IMIR declarations with attachments, a WSO workflow and the
/// feature definitions the jobs read.
/// </summary>
public static class DemoCompany
{
    /// <summary>
    /// The whole month as one period; Kalendarz walks it date by date and both WSO workflows store
    /// it as Okres.
    /// </summary>
    public static readonly FromTo Marzec = new(new Date(2024, 3, 1), new Date(2024, 3, 31));

    public static Database Create()
    {
        var database = new Database();
        using var s = new Login(database, "Kadrowa").CreateSession(false, false);

        // Ten zone definitions keyed by code, of which only LB is flagged Przerwa; later code
        // looks them up as strefy["PN"], and ToDictionary would throw on a repeated code.
        var strefy = new[] { ("PN", "Praca normalna", false), ("LB", "Przerwa", true), ("CP", "Czas ponadnormatywny", false),
            ("NDO", "Nadgodziny do odbioru", false), ("NP", "Nadgodziny płatne", false), ("NP_", "Nadgodziny płatne (Norlador)", false),
            ("ONG", "Odbiór nadgodzin", false), ("WP", "Wyjście prywatne", false), ("OWP", "Odpracowanie wyjścia prywatnego", false),
            ("ZWP", "Wyjście prywatne zmniejszające czas pracy", false) }
            .ToDictionary(d => d.Item1, d => s.AddRow(new DefinicjaStrefy { Kod = d.Item1, Nazwa = d.Item2, Przerwa = d.Item3 }));

        var praca = s.AddRow(new DefinicjaDnia { Kod = "PN", Nazwa = "Praca", Typ = TypDnia.Pracy });
        praca.Praca.OdGodziny = new Time(8, 0);
        praca.Praca.Czas = new Time(8, 0);
        // The working-day zones run PN from 8:00 for 4:00, LB from 12:00 for 0:30, then PN from
        // 12:30 for 4:00, so 8 hours of work end at 16:30.
        praca.Strefy.Add(new StrefaDefinicjiDnia(strefy["PN"], new Time(8, 0), new Time(4, 0)));
        praca.Strefy.Add(new StrefaDefinicjiDnia(strefy["LB"], new Time(12, 0), new Time(0, 30)));
        praca.Strefy.Add(new StrefaDefinicjiDnia(strefy["PN"], new Time(12, 30), new Time(4, 0)));
        var wolny = s.AddRow(new DefinicjaDnia { Kod = "W", Nazwa = "Wolny", Typ = TypDnia.Wolny });

        // The two calendars differ only in their working-day zones: split by the break as in the
        // day definition, or one PN zone of 8 hours.
        var zPrzerwa = Kalendarz(s, "Standard", praca, wolny, strefy, true);
        var bezPrzerwy = Kalendarz(s, "Bez przerwy", praca, wolny, strefy, false);

        var kowalski = Pracownik(s, "001", "Jan", "Kowalski", "80010112345", zPrzerwa, "Polna", "1", "00-950", "Warszawa");
        kowalski.Historia.AdresDoKorespondencji = new Adres { Ulica = "Skrytka", NrDomu = "12", KodPocztowyS = "00-001", Miejscowosc = "Warszawa" };
        var nowak = Pracownik(s, "002", "Anna", "Nowak", "85020254321", zPrzerwa, "Lipowa", "7", "30-001", "Kraków");
        // Employee 002 gets plan days for each date from the 4th to the 8th that start at 7:00
        // instead of 8:00, so they read PN 7:00–11:00, LB 11:00–11:30, PN 11:30–15:30.
        foreach (var data in new FromTo(new Date(2024, 3, 4), new Date(2024, 3, 8)))
            Dzien(s, new DzienPlanu(nowak, data), praca, strefy, new Time(7, 0), true);
        // Employee 003 has no PESEL or home address and uses the calendar without breaks; the
        // history then gets a registered address, an ID document, a half-time post ending within
        // the month and a pension insurance end one day after it.
        var wisniewski = Pracownik(s, "003", "Piotr", "Wiśniewski", "", bezPrzerwy, "", "", "", "");
        wisniewski.Historia.AdresZameldowania = new Adres { Ulica = "Długa", NrDomu = "3", KodPocztowyS = "80-001", Miejscowosc = "Gdańsk" };
        wisniewski.Historia.Dokument.SeriaNumer = "ABC123456";
        wisniewski.Historia.Etat.Okres = new FromTo(new Date(2020, 1, 1), new Date(2024, 3, 20));
        wisniewski.Historia.Etat.Zaszeregowanie.Wymiar = new Fraction(1, 2);
        wisniewski.Historia.Etat.Ubezpieczenia.Emerytalne.Do = new Date(2024, 3, 21);
        // Two one-day absences: the first keeps CałyDzień at its default, the second sets it to
        // false.
        wisniewski.Nieobecności.Add(new Nieobecność { Okres = new FromTo(new Date(2024, 3, 11), new Date(2024, 3, 11)) });
        wisniewski.Nieobecności.Add(new Nieobecność { Okres = new FromTo(new Date(2024, 3, 12), new Date(2024, 3, 12)), CałyDzień = false });
        var zielinska = Pracownik(s, "004", "Ewa", "Zielińska", "90030398765", zPrzerwa, "", "", "", "");

        foreach (var (nazwa, typ) in new[] { ("Przełożony", FeatureTypeNumber.Reference), ("Struktura raportowa", FeatureTypeNumber.Reference),
            ("Data badania", FeatureTypeNumber.Date), ("Stanowisko", FeatureTypeNumber.String) })
            s.AddRow(new FeatureDefinition("Pracownicy") { Name = nazwa, TypeNumber = typ, History = true });
        BusinessModule.GetInstance(s).CfgNodes.Root.Features["NazwaPlikuAspx"] = "swiadectwo_pracy.aspx";

        // One structure named like the Struktura raportowa feature, with root FIRMA and its child
        // IT, the only element given the Dział definition.
        var struktura = s.AddRow(new StrukturaOrganizacyjna { Nazwa = "Struktura raportowa" });
        var root = s.AddRow(new ElementStrukturyOrganizacyjnej(struktura) { Kod = "FIRMA", Nazwa = "Firma" });
        var dzial = s.AddRow(new DefinicjaElementuStrukturyOrganizacyjnej { Struktura = struktura, Nazwa = "Dział" });
        s.AddRow(new ElementStrukturyOrganizacyjnej(root) { Kod = "IT", Nazwa = "Dział IT", Definicja = dzial });

        var firma = CoreModule.GetInstance(s).Config.Firma;
        firma.Pieczątka.Nazwa = "DORBENOR SP. Z O.O.";
        firma.Pieczątka.NazwaSkrócona = "DorbeNor Sp. z o.o.";
        firma.AdresSiedziby = new Adres { Ulica = "Złota", NrDomu = "44", KodPocztowyS = "00-120", Miejscowosc = "Warszawa" };

        // The approved list gets a register entry plus Zatwierdzona true and Bufor false, the same
        // state Host.Zatwierdz produces when approving.
        var lista = s.AddRow(new ListaPlac { Numer = "L/2024/03", MiesiacZUS = new YearMonth(2024, 3) });
        CoreModule.GetInstance(s).DokEwidencji.AddRow(new CoreModule.DokEwidencjiRow { Dokument = lista });
        (lista.Zatwierdzona, lista.Bufor) = (true, false);
        // One accepted verification by the Kadrowa operator, stored through the verification's own
        // Save.
        var zatwierdzenie = new ListaPlacVerification(lista);
        zatwierdzenie.Items.Add(new ListaPlacVerification.Item { Accepted = true, Operator = "Kadrowa", Time = new DateTime(2024, 3, 29, 15, 0, 0) });
        zatwierdzenie.Save();
        var korekta = s.AddRow(new ListaPlac { Numer = "L/2024/03/K", MiesiacZUS = new YearMonth(2024, 3) });
        // W/1 and W/3 go on the approved list and W/2 on the correction list, which stays
        // unapproved, so employee 001 appears on both lists.
        s.AddRow(new Wyplata { Numer = "W/1", Pracownik = kowalski, ListaPlac = lista, Data = new Date(2024, 3, 29) });
        s.AddRow(new Wyplata { Numer = "W/2", Pracownik = kowalski, ListaPlac = korekta, Data = new Date(2024, 3, 29) });
        s.AddRow(new Wyplata { Numer = "W/3", Pracownik = wisniewski, ListaPlac = lista, Data = new Date(2024, 3, 29) });

        Przelewy(s, kowalski, nowak, wisniewski, zielinska);
        Deklaracje(s, kowalski, nowak, wisniewski);

        // Two workflows of one WSO definition, WSO/1 open for employee 004 and WSO/2 closed for
        // employee 001, both with Okres set to Marzec.
        var wso = s.AddRow(new WFDefinition { Symbol = "WSO", Nazwa = "Wniosek o skorygowanie obecności" });
        var otwarty = s.AddRow(new WFWorkflow { Definition = wso, Number = "WSO/1", Data = new Date(2024, 3, 10) });
        otwarty.Features["AnulowaniePracownik"] = zielinska;
        otwarty.Features["Okres"] = Marzec;
        var zamkniety = s.AddRow(new WFWorkflow { Definition = wso, Number = "WSO/2", Data = new Date(2024, 3, 2), IsClosed = true });
        zamkniety.Features["AnulowaniePracownik"] = kowalski;
        zamkniety.Features["Okres"] = Marzec;

        // Single Save for every row added through s, including those added by the helpers.
        s.Save();
        return database;
    }

    /// <summary>
    /// Adds a named calendar and one day for each date of Marzec. A date counts as a working day
    /// unless it is Saturday, Sunday or a holiday by Date.IsHoliday; working days get praca with
    /// zones from 8:00, with or without the break as przerwa says, while other days get wolny and
    /// null, so Dzien adds no zones for them.
    /// </summary>
    private static Kalendarz Kalendarz(Session s, string nazwa, DefinicjaDnia praca, DefinicjaDnia wolny, Dictionary<string, DefinicjaStrefy> strefy, bool przerwa)
    {
        var kalendarz = s.AddRow(new Kalendarz { Nazwa = nazwa, DefinicjaDnia = praca, DefinicjaWolna = wolny });
        foreach (var data in Marzec)
        {
            var roboczy = data.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !Date.IsHoliday(data);
            Dzien(s, new DzienKalendarza(kalendarz, data), roboczy ? praca : wolny, strefy, new Time(8, 0), roboczy ? przerwa : null);
        }
        return kalendarz;
    }

    /// <summary>A calendar or plan day; a working one gets PN zones of 8:00 from the start, split by a 0:30 LB break when asked.</summary>
    private static void Dzien(Session s, DzienKalendarzaBase dzien, DefinicjaDnia definicja, Dictionary<string, DefinicjaStrefy> strefy, Time od, bool? przerwa)
    {
        dzien.Definicja = definicja;
        s.AddRow(dzien);
        // With od = 8:00 and true the parts are PN 8:00 for 4:00, LB 12:00 for 0:30 and PN 12:30
        // for 4:00; false gives one PN 8:00 for 8:00; null gives no parts.
        var czesci = przerwa switch
        {
            true => new[] { ("PN", od, new Time(4, 0)), ("LB", od + new Time(4, 0), new Time(0, 30)), ("PN", od + new Time(4, 30), new Time(4, 0)) },
            false => [("PN", od, new Time(8, 0))],
            null => [],
        };
        foreach (var (kod, start, czas) in czesci)
        {
            // strefy[kod] throws when a code is missing; PN and LB, the only codes used, are among
            // the ten definitions.
            var strefa = s.AddRow(new StrefaKalendarza(dzien) { Definicja = strefy[kod] });
            strefa.Praca.OdGodziny = start;
            strefa.Praca.Czas = czas;
        }
    }

    /// <summary>
    /// Adds an employee on the given calendar with an open-ended post (Date.MaxValue end), a fixed
    /// pension insurance end and the given home address; Create changes the history afterwards
    /// where an employee differs.
    /// </summary>
    private static Pracownik Pracownik(Session s, string kod, string imie, string nazwisko, string pesel, Kalendarz kalendarz,
        string ulica, string nr, string kodPocztowy, string miejscowosc)
    {
        var pracownik = s.AddRow(new Pracownik { Kod = kod, Imię = imie, Nazwisko = nazwisko, PESEL = pesel });
        pracownik.Historia.Etat.Kalendarz = kalendarz;
        pracownik.Historia.Etat.Okres = new FromTo(new Date(2020, 1, 1), Date.MaxValue);
        pracownik.Historia.Etat.Ubezpieczenia.Emerytalne.Do = new Date(2024, 12, 31);
        pracownik.Historia.AdresZamieszkania = new Adres { Ulica = ulica, NrDomu = nr, KodPocztowyS = kodPocztowy, Miejscowosc = miejscowosc };
        return pracownik;
    }

    /// <summary>
    /// Adds the BANK register in PLN, BANK EUR in euro, two contractors and six transfers numbered
    /// PRZ 1 to 6; the local Rachunek adds a counterparty account, and Przelew fills in and adds
    /// one transfer.
    /// </summary>
    private static void Przelewy(Session s, Pracownik kowalski, Pracownik nowak, Pracownik wisniewski, Pracownik zielinska)
    {
        var pln = s.AddRow(new EwidencjaSP
        {
            Symbol = "BANK", Waluta = new Waluta("PLN"),
            Rachunek = s.AddRow(new RachunekBankowy { Numer = new NumerRachunku("PL61109010140000071219812874"), SWIFT = "WBKPPLPP", Bank = new Bank { Nazwa = "Santander Bank Polska" } }),
        });
        pln.Features["ClientIdentifierGDFF"] = "DORBENORGDFF";
        pln.Features["RachunekGlownyOplat"] = "27114020040000300201355387";
        // BANK EUR reuses the account row of BANK instead of adding one, so both registers share
        // it.
        var eur = s.AddRow(new EwidencjaSP { Symbol = "BANK EUR", Waluta = new Waluta("EUR"), Rachunek = pln.Rachunek });
        var kontrahent = s.AddRow(new Kontrahent
        {
            Kod = "MULLER", Nazwa = "Müller Maschinen GmbH",
            Adres = new Adres { Ulica = "Hauptstraße", NrDomu = "5", KodPocztowyS = "10115", Miejscowosc = "Berlin", KodKraju = "DE" },
        });
        var slusarz = s.AddRow(new Kontrahent
        {
            Kod = "SLUSARZ", Nazwa = "Ślusarz Łódź Sp. z o.o.",
            Adres = new Adres { Ulica = "Piotrkowska", NrDomu = "100", KodPocztowyS = "90-001", Miejscowosc = "Łódź" },
        });

        // Each call adds a new bank account and a counterparty account wrapping it; a null adres
        // gives the bank a fixed default address.
        RachunekBankowyPodmiotu Rachunek(string numer, string swift, string bank, Adres adres = null) => s.AddRow(new RachunekBankowyPodmiotu
        {
            Rachunek = s.AddRow(new RachunekBankowy { Numer = new NumerRachunku(numer), SWIFT = swift, Bank = new Bank { Nazwa = bank, Adres = adres ?? new Adres { Ulica = "Puławska", NrDomu = "15", KodPocztowyS = "02-515", Miejscowosc = "Warszawa" } } }),
        });

        // The ordering account always comes from BANK and the recipient account is copied from
        // rachunek; ??= sets EwidencjaSP to BANK only when the caller left it null, so transfers 3
        // and 6 keep BANK EUR. With platnosc true the single item carries a Platnosc of the same
        // amount and currency, with false its DokPrzelew is null.
        void Przelew(PrzelewBase przelew, int numer, IPodmiotKasowy podmiot, RachunekBankowyPodmiotu rachunek, decimal kwota, string waluta, bool platnosc)
        {
            przelew.Numer = new NumerDokumentu("PRZ", numer);
            przelew.Data = new Date(2024, 3, 29);
            przelew.Podmiot = podmiot;
            przelew.Rachunek = rachunek;
            przelew.RachunekOdbiorcy = rachunek.Rachunek.Numer;
            przelew.RachunekZleceniodawcy = pln.Rachunek.Numer;
            przelew.Kwota = new Currency(kwota, waluta);
            przelew.EwidencjaSP ??= pln;
            przelew.Pozycje.Add(new PozycjaPrzelewu { DokPrzelew = platnosc ? new Platnosc { KwotaKsiegi = new Currency(kwota, waluta) } : null });
            s.AddRow(przelew);
        }

        // The six transfers cover fee codes OUR, SHA, BEN and SHAwBEN, a second title line and a
        // number with no country prefix and empty SWIFT (2), euro to foreign accounts (3, 6),
        // split payment (4) and an item without a payment (5).
        Przelew(new PrzelewBase { Tytulem1 = "Wynagrodzenie za marzec 2024", KodOplaty = PrzelewWalutowyKodOplaty.OUR }, 1, kowalski,
            Rachunek("PL83102010260000042270201111", "BPKOPLPW", "PKO Bank Polski"), 5000.00m, "PLN", true);
        Przelew(new PrzelewBase { Tytulem1 = "Wynagrodzenie za marzec 2024", Tytulem2 = "Premia kwartalna", KodOplaty = PrzelewWalutowyKodOplaty.SHA }, 2, nowak,
            Rachunek("12105000997603123456789123", "", "Bank Spółdzielczy w Żyrardowie"), 4200.50m, "PLN", true);
        Przelew(new PrzelewWalutowy { Tytulem1 = "Faktura 2024/03/17", KodOplaty = PrzelewWalutowyKodOplaty.BEN, EwidencjaSP = eur }, 3, kontrahent,
            Rachunek("DE89370400440532013000", "COBADEFFXXX", "Commerzbank",
                new Adres { Ulica = "Kaiserplatz", NrDomu = "1", KodPocztowyS = "60311", Miejscowosc = "Frankfurt am Main", KodKraju = "DE" }), 1000.00m, "EUR", true);
        Przelew(new PrzelewBase { Tytulem1 = "Faktura FV/12/2024", MPP = true, KodOplaty = PrzelewWalutowyKodOplaty.SHAwBEN }, 4, slusarz,
            Rachunek("PL10105000997603123456789123", "INGBPLPW", "ING Bank Śląski"), 1230.00m, "PLN", true);
        Przelew(new PrzelewBase { Tytulem1 = "Zaliczka", KodOplaty = PrzelewWalutowyKodOplaty.OUR }, 5, wisniewski,
            Rachunek("PL49102010260000042270209999", "BPKOPLPW", "PKO Bank Polski"), 800.00m, "PLN", false);
        Przelew(new PrzelewWalutowy { Tytulem1 = "Dieta za delegację", KodOplaty = PrzelewWalutowyKodOplaty.SHA, EwidencjaSP = eur }, 6, zielinska,
            Rachunek("DE44500105175407324931", "INGDDEFF", "ING-DiBa"), 300.00m, "EUR", true);
    }

    /// <summary>
    /// Adds PIT11 and IMIR definitions and four declarations over the whole year, each with one
    /// attachment; PIT11/2 corrects PIT11/1 through DeklaracjaKorygowana, and only PIT11/3 has a
    /// read-only attachment.
    /// </summary>
    private static void Deklaracje(Session s, Pracownik kowalski, Pracownik nowak, Pracownik wisniewski)
    {
        var pit11 = s.AddRow(new DefinicjaDokumentu { Symbol = "PIT11" });
        var imir = s.AddRow(new DefinicjaDokumentu { Symbol = "IMIR" });
        var rok = new FromTo(new Date(2024, 1, 1), new Date(2024, 12, 31));

        // The attachment bytes are the UTF-8 text of the number, a colon and the employee's
        // ImięNazwisko, so PIT11/3 holds "PIT11/3: " followed by that name.
        Deklaracja Deklaracja(DefinicjaDokumentu definicja, string numer, Pracownik podmiot, string zalacznik, AccessRights prawa, Deklaracja korygowana = null)
        {
            var deklaracja = s.AddRow(new Deklaracja { Definicja = definicja, Numer = numer, Okres = rok, Podmiot = podmiot, DeklaracjaKorygowana = korygowana });
            s.AddRow(new Attachment(deklaracja, zalacznik, System.Text.Encoding.UTF8.GetBytes($"{numer}: {podmiot.ImięNazwisko}")) { AccessRight = prawa });
            return deklaracja;
        }

        var pierwotna = Deklaracja(pit11, "PIT11/1", kowalski, "PIT-11 2024.pdf", AccessRights.FullAccess);
        Deklaracja(pit11, "PIT11/2", kowalski, "PIT-11 2024 korekta.pdf", AccessRights.FullAccess, pierwotna);
        Deklaracja(pit11, "PIT11/3", nowak, "PIT-11 2024.pdf", AccessRights.ReadOnly);
        Deklaracja(imir, "IMIR/1", wisniewski, "IMIR 2024.pdf", AccessRights.FullAccess);
    }
}
