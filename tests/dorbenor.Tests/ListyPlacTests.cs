/*
 * Tests the payslip and certificate prints, the login check for the Weryfikacja feature, the
 * Zweryfikuj action and the approval history of payroll lists. Prints go through the report
 * service into the Demo folder, and their names and contents are checked. The verification columns
 * are read through WeryfikacjaListaPlacWorker, set on a list found by its number.
 */
using dorbenor.tools.Tools;
using dorbenor.tools.Workers;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Place;
using Xunit;

namespace dorbenor.Tests;

/// <summary>Payslip and certificate prints, the approval listener and the verification of payroll lists.</summary>
public class ListyPlacTests
{
    /// <summary>
    /// Ordinal ordering sorts '-' before '.', so "x-1.pdf" is listed ahead of "x.pdf".
    /// </summary>
    private static string[] Pliki(Demo demo) => Directory.GetFiles(demo.Folder).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

    [Fact]
    public void Paski_are_PDFs_named_by_code_and_date_with_clashes_numbered()
    {
        using var demo = new Demo();

        // Plik only supplies the folder, and each name is built from the code and date. W/1 and
        // W/2 give the same name, so the second one gets "-1".
        demo.Run(@"DorbeNor Tools\Drukuj Paski Wypłat", $"Plik={Path.Combine(demo.Folder, "x.pdf")}", "wybrane=W/1,W/2");

        Assert.Equal(["001_03-29-2024-1.pdf", "001_03-29-2024.pdf"], Pliki(demo));
        var pdf = File.ReadAllText(Path.Combine(demo.Folder, "001_03-29-2024.pdf"));
        Assert.StartsWith("%PDF-1.4", pdf);
        // The report stub writes the template's file name into the PDF text, so this shows which
        // template was used.
        Assert.Contains("(Wydruk: wyplata pasek z adresem.aspx)", pdf);
    }

    [Theory]
    [InlineData("GOOGLE POLAND SP. Z O.O.", "W/1,W/2", "001_03_2024_payslip.pdf", "001_03_2024_payslip_2.pdf")]
    [InlineData("GARRIREN POLAND SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ", "W/1,W/3", "Kowalski Jan_80010112345_03-29-2024.pdf", "Wiśniewski Piotr_ABC123456_03-29-2024.pdf")]
    public void Paski_follow_the_naming_scheme_of_the_company_stamp(string pieczatka, string wybrane, string pierwszy, string drugi)
    {
        using var demo = new Demo();
        demo.Run("firma", pieczatka);

        demo.Run(@"DorbeNor Tools\Drukuj Paski Wypłat", $"Plik={Path.Combine(demo.Folder, "x.pdf")}", $"wybrane={wybrane}");

        // The company stamp chooses the naming scheme: one stamp numbers a clash "_2", the other
        // names the file by surname, name, an identifier and the date.
        Assert.Equal([pierwszy, drugi], Pliki(demo));
    }

    [Fact]
    public void Swiadectwa_print_the_certificate_and_postal_form_with_the_first_address_given()
    {
        using var demo = new Demo();

        var output = demo.Run(@"DorbeNor Tools\Drukuj Świadectwo pracy", "NaDzien=2024-03-20", "Rodzaj=1", "Przyczyna=Wypowiedzenie",
            $"Plik={Path.Combine(demo.Folder, "x.pdf")}", "wybrane=001,003,004");

        // The certificate for 001 is named with 2024-12-30 rather than with NaDzien.
        Assert.Contains("001_2024-12-30.pdf", Pliki(demo));
        Assert.Contains("003_2024-03-20.pdf", Pliki(demo));
        Assert.Contains("Formularz pocztowy_004.pdf", Pliki(demo));
        Assert.Contains("(Wydruk: swiadectwo_pracy.aspx)", File.ReadAllText(Path.Combine(demo.Folder, "001_2024-12-30.pdf")));
        Assert.Contains("Formularz pocztowy: Jan Kowalski - Skrytka 12, 00-001 Warszawa", output);
        Assert.Contains("Formularz pocztowy: Piotr Wiśniewski - Długa 3, 80-001 Gdańsk", output);
        // Each postal form prints the first address found, and an employee without one gives "Brak
        // adresu".
        Assert.Contains("Formularz pocztowy: Brak adresu", output);
    }

    [Fact]
    public void Swiadectwa_fail_without_their_template()
    {
        using var demo = new Demo();
        using (var session = demo.Session())
            BusinessModule.GetInstance(session).CfgNodes.Root.Features["NazwaPlikuAspx"] = "brak.aspx";

        var output = demo.Run(@"DorbeNor Tools\Drukuj Świadectwo pracy", "NaDzien=2024-03-20", "Przyczyna=Porozumienie", $"Plik={Path.Combine(demo.Folder, "x.pdf")}", "wybrane=001");

        Assert.Contains("Błąd: Nie znaleziono wzorca wydruku", output);
        // The failure leaves no files behind.
        Assert.Empty(Pliki(demo));
    }

    [Theory]
    [InlineData("t", true)]
    [InlineData("n", false)]
    public void Login_offers_the_missing_Weryfikacja_feature(string odpowiedz, bool dodana)
    {
        using var demo = new Demo(odpowiedz);
        // The host logs in while starting, and the question is answered from the console input
        // that Demo was given.
        Assert.Contains("Nie znaleziono wymaganej cechy 'Weryfikacja' dla dodatku 'dorbenor.tools'. Dodać?", demo.Output);

        using var session = demo.Session();
        var definicja = BusinessModule.GetInstance(session).FeatureDefs.ByName["ListyPlac", "Weryfikacja"];
        // "t" adds the feature as a String type. With "n" the definition is missing or of another
        // type.
        Assert.Equal(dodana, definicja?.TypeNumber == FeatureTypeNumber.String);

        var start = demo.Output.Length;
        demo.Host.Engine.Login(demo.Host.Database, "Kadrowa");
        // A second login asks again only when the feature was not added.
        Assert.Equal(dodana, !demo.Output[start..].Contains("Dodać?"));
    }

    private static WeryfikacjaListaPlacWorker Kolumny(Session session, string numer) =>
        new() { Lista = session.Tables[typeof(ListaPlac)].Cast<ListaPlac>().Single(l => l.Numer == numer) };

    [Fact]
    public void Zweryfikuj_adds_a_verification_after_the_approval()
    {
        using var demo = new Demo();

        demo.Run("Zweryfikuj", "wybrane=L/2024/03");

        using var session = demo.Session();
        var kolumny = Kolumny(session, "L/2024/03");
        Assert.Equal(new DateTime(2024, 3, 29, 15, 0, 0), kolumny.Zatwierdzona);
        Assert.Equal("Kadrowa", kolumny.ZatwierdzonaPrzez);
        // The verification time has to be later than the approval time that is already in the demo
        // data.
        Assert.True(kolumny.Zweryfikowana > kolumny.Zatwierdzona);
        Assert.Equal("Administrator", kolumny.ZweryfikowanaPrzez);
    }

    [Fact]
    public void Zweryfikuj_is_not_offered_for_a_list_not_approved_or_already_verified()
    {
        using var demo = new Demo();
        demo.Run("Zweryfikuj", "wybrane=L/2024/03");

        Assert.Contains("Błąd: Akcja \"Zweryfikuj\" nie jest dostępna", demo.Run("Zweryfikuj", "wybrane=L/2024/03"));
        // A list that is already verified and a list that is not approved both make the action
        // unavailable.
        Assert.Contains("Błąd: Akcja \"Zweryfikuj\" nie jest dostępna", demo.Run("Zweryfikuj", "wybrane=L/2024/03/K"));
    }

    [Fact]
    public void Approving_and_taking_back_to_buffer_are_recorded_in_the_history()
    {
        using var demo = new Demo();
        demo.Host.Engine.Login(demo.Host.Database, "Kadrowa");

        demo.Run("zatwierdz", "L/2024/03/K");
        using (var session = demo.Session())
        {
            var kolumny = Kolumny(session, "L/2024/03/K");
            Assert.Single(new ListaPlacVerification(kolumny.Lista).Items);
            Assert.Equal("Administrator", kolumny.ZatwierdzonaPrzez);
            // The approval is recorded at the current time, with one history item.
            Assert.True(kolumny.Zatwierdzona > DateTime.Now.AddMinutes(-1));
        }

        demo.Run("Zweryfikuj", "wybrane=L/2024/03");
        demo.Run("bufor", "L/2024/03");
        using (var session = demo.Session())
        {
            var kolumny = Kolumny(session, "L/2024/03");
            // Taking the list back to the buffer resets both dates to DateTime.MinValue and the
            // verifier to an empty string.
            Assert.Equal(DateTime.MinValue, kolumny.Zatwierdzona);
            Assert.Equal(DateTime.MinValue, kolumny.Zweryfikowana);
            Assert.Equal("", kolumny.ZweryfikowanaPrzez);
        }
    }

    [Fact]
    public void History_keeps_apart_entries_saved_with_the_same_time()
    {
        using var demo = new Demo();
        using var session = demo.Session();
        var lista = Kolumny(session, "L/2024/03/K").Lista;
        var historia = new ListaPlacVerification(lista);
        var czas = new DateTime(2024, 3, 29, 15, 0, 0);
        historia.Items.Add(new ListaPlacVerification.Item { Accepted = true, Time = czas, Operator = "Kadrowa" });
        historia.Items.Add(new ListaPlacVerification.Item { Verification = true, Time = czas, Operator = "Administrator" });

        historia.Save();

        // Two items with the same Time survive saving and reloading as two entries, in the order
        // they were added.
        Assert.Equal(["Kadrowa", "Administrator"], new ListaPlacVerification(lista).Items.Select(i => i.Operator));
    }
}
