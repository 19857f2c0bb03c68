/*
 * Runs the example host for tests on a fresh demo company. The constructor swaps the console's
 * output for a buffer and its input for a fixed answer, then starts the Host and creates a
 * temporary folder. Dispose restores the console and deletes the folder. Console redirection
 * affects the whole process, which is why the assembly attribute turns off parallel test runs.
 */
using EnovaHost;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace dorbenor.Tests;

/// <summary>The example host on a fresh demo company, with its console output caught and a folder for files.</summary>
public sealed class Demo : IDisposable
{
    private readonly StringWriter output = new();
    private readonly TextWriter console = Console.Out;
    private readonly TextReader input = Console.In;

    /// <summary>
    /// The console is redirected before the Host is created, so anything the host prints or reads
    /// while starting, such as a login question, goes through the buffer and odpowiedz.
    /// </summary>
    public Demo(string odpowiedz = "")
    {
        Console.SetOut(output);
        Console.SetIn(new StringReader(odpowiedz));
        Host = new Host();
        Folder = Directory.CreateTempSubdirectory("dorbenor").FullName;
    }

    public Host Host { get; }
    public string Folder { get; }
    public string Output => output.ToString();

    /// <summary>
    /// Returns only the text this command printed. For example, if the buffer holds 120 characters
    /// before the call and 200 after it, the result is characters 120 to 199.
    /// </summary>
    public string Run(params string[] command)
    {
        var start = output.GetStringBuilder().Length;
        Host.Execute(command);
        return output.ToString()[start..];
    }

    public string Plik(string nazwa, params string[][] wiersze) => Arkusz.Zapisz(Path.Combine(Folder, nazwa), wiersze);

    public Session Session() => Host.Login.CreateSession(false, false);

    public static Pracownik Pracownik(Session session, string kod) => KadryModule.GetInstance(session).Pracownicy.WgKodu[kod];

    /// <summary>The work day's zones as "KOD od czas", ordered by start.</summary>
    public string Strefy(string kod, Date data)
    {
        using var session = Session();
        var dzien = Pracownik(session, kod).DniPracy[data];
        // A date with no work day gives an empty string rather than throwing.
        return dzien == null ? "" : string.Join("; ", dzien.Strefy.OrderBy(s => s.OdGodziny).Select(s => $"{s.Definicja.Kod} {s.OdGodziny} {s.Czas}"));
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Console.SetIn(input);
        // The recursive delete also removes every sheet and print the test wrote into the folder.
        Directory.Delete(Folder, true);
    }
}
