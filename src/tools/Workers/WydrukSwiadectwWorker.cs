/*
 * Writes two PDF reports for each selected employee into the folder of @params.Plik. The work
 * certificate uses the template named by the "NazwaPlikuAspx" feature. The postal form uses
 * formularz_pocztowy.aspx. Both templates are taken from the Wydruk folder beside the assembly and
 * read one shared context. Any exception is written to the console and rethrown, which ends the
 * loop; files already written for earlier employees stay on disk.
 */
using dorbenor.tools.UI.Params;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Types;
using System;
using System.Diagnostics;
using System.IO;

[assembly: Worker(typeof(dorbenor.tools.Workers.WydrukSwiadectwWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers;

public class WydrukSwiadectwWorker
{
    [Context]
    public WydrukSwiadectwParams @params { get; set; }

    [Context]
    public Pracownik[] Pracownicy { get; set; }

    [Action(@"DorbeNor Tools\Drukuj Świadectwo pracy", Mode = ActionMode.Progress | ActionMode.ConfirmSave)]
    public void GenerujWydrukSwiadectwo()
    {
        try
        {
            foreach (Pracownik pr in Pracownicy)
            {
                // The history record valid on NaDzien supplies the insurance date and the
                // addresses used below.
                PracHistoria prac = pr[@params.NaDzien];
                var nazwaPlikuAspx = BusinessModule.GetInstance(pr.Session).CfgNodes.Root.Features.GetString("NazwaPlikuAspx");
                
                var executableLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Context entries are keyed by type, so only one int and one string fit: the int
                // is Rodzaj and the string is the Przyczyna text. The templates must read them by
                // those types.
                Context context = Context.Empty.Clone(pr.Session);
                context.Set(typeof(PracHistoria), prac, false);
                context.Set(typeof(Pracownik), pr, false);
                context.Set(typeof(Soneta.Types.Date), @params.NaDzien, false);
                context.Set(typeof(int), @params.Rodzaj, false);
                context.Set(typeof(string), @params.Przyczyna.ToString(), false);
                
                var reportService = pr.Session.GetService<IReportService>();
                
                var reportResult1 = new Soneta.Business.UI.ReportResult()
                {
                    Context = context,
                    Target = Soneta.Business.UI.ReportTargets.File,
                    OutputFormat = Soneta.Business.UI.ReportFormats.Pdf,
                    TemplateFileName = Path.Combine(executableLocation, "Wydruk", nazwaPlikuAspx)
                };
                // The certificate name uses the day before pension insurance ends; an end day D
                // gives Kod_(D minus one).pdf, formatted by Date.ToString.
                var dataPlus = prac.Etat.Ubezpieczenia.Emerytalne.Do;
                dataPlus = dataPlus.AddDays(-1);
                var swiadectwoNazwa = pr.Kod + "_" + dataPlus + ".pdf";
                using var streamW1 = reportService.GenerateReport(reportResult1);
                // Only the directory of @params.Plik is used. File.Create overwrites an existing
                // file with the same name.
                SaveOnDisk(Path.Combine(Path.GetDirectoryName(@params.Plik), swiadectwoNazwa), streamW1);
                var opisFormularza = "";
                // Takes the first address among correspondence, residence and registration that is
                // not blank. An address counts as blank only if street, house number, town and
                // postal code are all empty strings. The text is only traced; it is not put into
                // the report context.
                if (!(prac.AdresDoKorespondencji.Ulica == "" && prac.AdresDoKorespondencji.NrDomu == "" && prac.AdresDoKorespondencji.Miejscowosc == "" && prac.AdresDoKorespondencji.KodPocztowyS == "")) opisFormularza = pr.ImięNazwisko + " - " + prac.AdresDoKorespondencji.ToString(); else if (!(prac.AdresZamieszkania.Ulica == "" && prac.AdresZamieszkania.NrDomu == "" && prac.AdresZamieszkania.Miejscowosc == "" && prac.AdresZamieszkania.KodPocztowyS == "")) opisFormularza = pr.ImięNazwisko + " - " + prac.AdresZamieszkania.ToString(); else if (!(prac.AdresZameldowania.Ulica == "" && prac.AdresZameldowania.NrDomu == "" && prac.AdresZameldowania.Miejscowosc == "" && prac.AdresZameldowania.KodPocztowyS == "")) opisFormularza = pr.ImięNazwisko + " - " + prac.AdresZameldowania.ToString(); else opisFormularza = "Brak adresu";
                Trace.WriteLine(opisFormularza, "Formularz pocztowy");
                var formularzNazwa = "Formularz pocztowy_" + pr.Kod + ".pdf";
                // The postal form reuses the certificate's context, so it sees the same employee,
                // date, Rodzaj and Przyczyna.
                var reportResult2 = new Soneta.Business.UI.ReportResult()
                {
                    Context = context,
                    Target = Soneta.Business.UI.ReportTargets.File,
                    OutputFormat = Soneta.Business.UI.ReportFormats.Pdf,
                    TemplateFileName = Path.Combine(executableLocation, "Wydruk", "formularz_pocztowy.aspx")
                };
                using var streamW2 = reportService.GenerateReport(reportResult2);
                SaveOnDisk(Path.Combine(Path.GetDirectoryName(@params.Plik), formularzNazwa), streamW2);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Błędy Workera: {0}", ex);
            throw;
        }
    }
    /// <summary>
    /// Rewinds the stream so the copy starts at its first byte, whatever position the generator
    /// left it at. This requires a seekable stream. Throws if the file does not exist after
    /// writing.
    /// </summary>
    private static void SaveOnDisk(string filepath, Stream streamW)
    {
        using (var fs = File.Create(filepath))
        {
            streamW.Seek(0L, SeekOrigin.Begin);
            Soneta.Tools.CoreTools.StreamCopy(streamW, fs);
            fs.Flush();
        }
        if (!File.Exists(filepath)) throw new Exception("Nie udało się wygenerować faktury");
    }

}
