/*
 * Runs the demo the way a host user would: the constructor builds the demo database and logs in as
 * Administrator through a WorkerEngine given the assembly that holds PasekWyplat. Execute maps one
 * command to an action. Akcja, Strefa and Zatwierdz each open their own session from that login
 * and save it; Strefa and Zatwierdz change rows inside session.Logout(true) and commit that before
 * saving, while Akcja passes the command to Engine.Run. Dump reads the results back in a fresh
 * session and prints them.
 */
using System.Globalization;
using dorbenor.tools.Workers;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.Business.Db;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Kasa;
using Soneta.Place;
using Soneta.Types;

namespace EnovaHost;

/// <summary>
/// Does the host's part: opens the demo company, logs in (so the add-on's listener runs) and carries out commands as a user
/// of the host would.
/// </summary>
public class Host
{
    public Host()
    {
        Engine = new WorkerEngine(typeof(PasekWyplat).Assembly);
        Database = DemoCompany.Create();
        // The database is created before the login that needs it.
        Login = Engine.Login(Database, "Administrator");
    }

    public WorkerEngine Engine { get; }
    public Database Database { get; }
    public Login Login { get; }

    /// <summary>Carries out one command; a failure is reported, not thrown.</summary>
    public void Execute(string[] command)
    {
        // Any exception from parsing or from an action is printed as Błąd with its message, so one
        // bad command does not stop the commands that follow it.
        try
        {
            // Patterns are tried top down and the last one takes any non-empty command left over,
            // so ["zatwierdz"] without a number reaches Akcja with caption zatwierdz and no
            // arguments; an empty array matches nothing.
            switch (command)
            {
                case ["eksport", var serializer, var plik, .. var wybrane]:
                    Eksport(serializer, plik, wybrane);
                    break;
                // strefa needs at least six items: employee code, date, zone definition code,
                // start and length as hh:mm, then any number of name=value features.
                case ["strefa", var kod, var data, var definicja, var od, var czas, .. var cechy]:
                    Strefa(kod, Date.Parse(data), definicja, Czas(od), Czas(czas), cechy);
                    break;
                case ["zatwierdz", var numer]:
                    Zatwierdz(numer, true);
                    break;
                case ["bufor", var numer]:
                    Zatwierdz(numer, false);
                    break;
                case ["firma", var nazwa]:
                    using (var session = Login.CreateSession(false, false))
                        CoreModule.GetInstance(session).Config.Firma.Pieczątka.Nazwa = nazwa;
                    break;
                case [var akcja, .. var argumenty]:
                    Akcja(akcja, argumenty);
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"Błąd: {e.Message}");
        }
    }

    /// <summary>
    /// Runs the worker with the given caption, saves the session and prints the result, or wykonano
    /// when Run returns null.
    /// </summary>
    private void Akcja(string caption, string[] argumenty)
    {
        using var session = Login.CreateSession(false, false);
        var wynik = Engine.Run(session, caption, argumenty);
        session.Save();
        Console.WriteLine($"{caption}: {wynik ?? "wykonano"}");
    }

    private void Eksport(string serializer, string plik, string[] wybrane)
    {
        // Looks for the serializer by simple name among the types in the PasekWyplat assembly
        // assignable to FormatEksportuPrzelewówSerializer, then creates it with its parameterless
        // constructor.
        var type = typeof(PasekWyplat).Assembly.GetTypes().FirstOrDefault(t => t.Name == serializer && typeof(FormatEksportuPrzelewówSerializer).IsAssignableFrom(t))
            ?? throw new ArgumentException($"Nieznany format {serializer}");
        using var session = Login.CreateSession(false, false);
        // Each extra argument may be "wybrane=a,b" or a bare list; ["wybrane=a,b", "c"] gives a,
        // b, c, and with no arguments the list is empty and every transfer is exported.
        var numery = wybrane.SelectMany(w => w.Replace("wybrane=", "").Split(',')).ToArray();
        var przelewy = session.Tables[typeof(PrzelewBase)].Cast<PrzelewBase>().Where(p => numery.Length == 0 || numery.Contains(p.Numer.ToString())).ToList();
        var bank = session.Tables[typeof(EwidencjaSP)].Cast<EwidencjaSP>().First(e => e.Symbol == "BANK");
        var path = ((FormatEksportuPrzelewówSerializer)Activator.CreateInstance(type)).Eksportuj(bank, przelewy, plik);
        Console.WriteLine($"eksport: zapisano {przelewy.Count} przelewów do {path}");
    }

    /// <summary>Adds a zone to the employee's work day, as a user does in the host.</summary>
    private void Strefa(string kod, Date data, string definicja, Time od, Time czas, string[] cechy)
    {
        using var session = Login.CreateSession(false, false);
        using (var t = session.Logout(true))
        {
            var kalend = KalendModule.GetInstance(session);
            var pracownik = KadryModule.GetInstance(session).Pracownicy.WgKodu[kod] ?? throw new ArgumentException($"Brak pracownika {kod}");
            // Reuses the employee's work day for that date when there is one, otherwise adds it.
            var dzien = pracownik.DniPracy[data] ?? kalend.DniPracy.AddRow(new DzienPracy(pracownik, data));
            var strefa = kalend.StrefyPracy.AddRow(new StrefaPracy(dzien));
            // Several definitions may share a code; the first is taken, and none is an error.
            strefa.Definicja = kalend.DefinicjeStref.WgKodu[definicja].FirstOrDefault() ?? throw new ArgumentException($"Brak definicji strefy {definicja}");
            strefa.Praca.OdGodziny = od;
            strefa.Praca.Czas = czas;
            // Each item is split on its first "=" only, so a value may contain "="; an item
            // without "=" throws on cecha[1], and Execute reports it.
            foreach (var cecha in cechy.Select(c => c.Split('=', 2)))
                strefa.Features[cecha[0]] = Wartosc(cecha[1]);
            t.Commit();
        }
        session.Save();
    }

    /// <summary>Approves a payroll list (its register entry is added) or takes it back to buffer (the entry is deleted).</summary>
    private void Zatwierdz(string numer, bool zatwierdz)
    {
        using var session = Login.CreateSession(false, false);
        using (var t = session.Logout(true))
        {
            var lista = session.Tables[typeof(ListaPlac)].Cast<ListaPlac>().FirstOrDefault(l => l.Numer == numer) ?? throw new ArgumentException($"Brak listy płac {numer}");
            var core = CoreModule.GetInstance(session);
            lista.Zatwierdzona = zatwierdz;
            lista.Bufor = !zatwierdz;
            // Approving adds a register entry on every call, so approving twice gives two entries,
            // while taking back deletes every entry for the list.
            if (zatwierdz)
                core.DokEwidencji.AddRow(new CoreModule.DokEwidencjiRow { Dokument = lista });
            else
                core.DokEwidencji.Where(d => d.Dokument == lista).ToList().ForEach(d => d.Delete());
            t.Commit();
        }
        session.Save();
    }

    /// <summary>
    /// Reads invariant TimeSpan text and keeps whole hours and minutes: "7:30" gives 7:30 and
    /// "1.02:15" gives 26:15; seconds are dropped and bad text throws.
    /// </summary>
    private static Time Czas(string text) => TimeSpan.Parse(text, CultureInfo.InvariantCulture) is var t ? new Time((int)t.TotalHours, t.Minutes) : Time.Zero;

    /// <summary>
    /// Text with ":" becomes a Time, then true or false a bool, then an int, otherwise the text
    /// itself: "8:00", "True" and "12" give 8:00, true and 12.
    /// </summary>
    private static object Wartosc(string text) =>
        text.Contains(':') ? Czas(text) : bool.TryParse(text, out var b) ? b : int.TryParse(text, out var i) ? i : text;

    /// <summary>Prints what the jobs change.</summary>
    public void Dump()
    {
        using var session = Login.CreateSession(false, false);
        Console.WriteLine("=== Definicje cech");
        foreach (var d in BusinessModule.GetInstance(session).FeatureDefs)
            Console.WriteLine($"{d.TableName}: {d.Name} ({d.TypeNumber})");
        Console.WriteLine("=== Pracownicy");
        foreach (var p in KadryModule.GetInstance(session).Pracownicy)
        {
            Console.WriteLine($"{p}");
            foreach (var cecha in p.Features)
                Console.WriteLine($"  cecha {cecha.Key}: {cecha.Value}");
            // Plan days are taken from all calendar days, filtered by type and by employee.
            foreach (DzienPlanu d in KalendModule.GetInstance(session).DniKalendarza.OfType<DzienPlanu>().Where(d => d.Pracownik == p))
                Console.WriteLine($"  dzień planu {d.Data} {d.Definicja}: {Strefy(d.Strefy)}");
            foreach (var d in KalendModule.GetInstance(session).DniPracy.WgPracownik[p])
                Console.WriteLine($"  dzień pracy {d.Data}: {Strefy(d.Strefy)}");
        }

        Console.WriteLine("=== Struktura organizacyjna");
        foreach (var struktura in CoreModule.GetInstance(session).StrukturyOrg)
        {
            Console.WriteLine(struktura.Nazwa);
            foreach (var e in struktura.WszystkieElementy)
            {
                var poziom = 0;
                // Depth counts parents up to the root, so the root is indented two spaces and each
                // level adds two more.
                for (var r = e.Parent; r != null; r = r.Parent)
                    poziom++;
                // The cast assumes the source of every link is a Pracownik and throws otherwise.
                Console.WriteLine($"{new string(' ', 2 * poziom + 2)}{e.Kod} {e.Nazwa}: {string.Join(", ", e.Powiązania.Select(w => ((Pracownik)w.Zrodlo).Kod))}");
            }
        }

        Console.WriteLine("=== Listy płac");
        foreach (var lista in session.Tables[typeof(ListaPlac)].Cast<ListaPlac>())
        {
            var w = new WeryfikacjaListaPlacWorker { Lista = lista };
            Console.WriteLine($"{lista.Numer}: Zatwierdzona={Kiedy(w.Zatwierdzona)} ZatwierdzonaPrzez={w.ZatwierdzonaPrzez} Zweryfikowana={Kiedy(w.Zweryfikowana)} ZweryfikowanaPrzez={w.ZweryfikowanaPrzez}");
        }

        Console.WriteLine("=== Załączniki");
        foreach (var a in BusinessModule.GetInstance(session).Attachments)
            Console.WriteLine($"{a.Parent}: {a.Name}");
    }

    /// <summary>
    /// DateTime.MinValue stands for "not set" and prints as empty.
    /// </summary>
    private static string Kiedy(DateTime time) => time == DateTime.MinValue ? "" : time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// One line per day: zones joined by "; ", each as code, start, length and its features as
    /// key=value; a zone with no definition prints an empty code.
    /// </summary>
    private static string Strefy(IEnumerable<StrefaDnia> strefy) =>
        string.Join("; ", strefy.Select(s => $"{s.Definicja?.Kod} {s.OdGodziny} {s.Czas}" + string.Concat(s.Features.Select(f => $" {f.Key}={f.Value}"))));
}
