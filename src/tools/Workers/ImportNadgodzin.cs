/*
 * Imports overtime from an .xls or .xlsx sheet by adding a CP-coded work zone to one working day
 * per row. Import checks the chosen path, opens the file with ExcelDataReader and, inside one
 * transaction on the context Session, reads the rows after the header: employee code, period
 * start, period end and an H:MM amount. For each row it walks the period and puts the whole amount
 * on the first planned working day that lies inside the employment period and has no absence. When
 * that day's plan day or work day is missing, it creates them first, copying the work day from the
 * plan. Any row that throws blocks the commit of all rows.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ExcelDataReader;
using dorbenor.tools.UI.Params;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

[assembly: Worker(typeof(dorbenor.tools.Workers.ImportNadgodzin), typeof(DzienPracy))]
namespace dorbenor.tools.Workers;

public class ImportNadgodzin
{
    /// <summary>
    /// Params.Plik is the spreadsheet path; an empty value ends the action with a message box.
    /// </summary>
    [Context] public ImportNadgodzinParams Params { get; set; }

    [Context] public Session Session { get; set; }

    [Action("DorbeNor Tools\\Import nadgodzin", Mode = ActionMode.ConfirmSession)]
    public object Import()
    {
        Trace.WriteLine("Rozpoczęto wczytywanie danych", "Import nadgodzin");
        Trace.WriteLine("SHOWOUTPUT", "Import nadgodzin");
        var plik = Params.Plik;
        // The path and extension are checked before the file is opened; in either failing case the
        // returned MessageBoxInformation replaces the import.
        if (string.IsNullOrEmpty(plik))
        {
            return new MessageBoxInformation("", "Nie wybrano pliku");
        }

        if (!plik.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) &&
            !plik.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            return new MessageBoxInformation("", "Nie poprawne rozszeżenie pliku");
        }

        var inputFileName = Path.GetFileName(plik);

        // The stream stays open until the method returns; the reader built on it is closed in the
        // finally block.
        using var stream = File.Open(plik, FileMode.Open);


        // The reader is picked from the file name: a name containing .xlsx gets the Open XML
        // reader, and any other name gets the binary .xls reader.
        var excelReader = inputFileName.Contains(".xlsx")
            ? ExcelReaderFactory.CreateOpenXmlReader(stream)
            : ExcelReaderFactory.CreateBinaryReader(stream);

        try
        {
            var isError = false;
            var kadryModul = KadryModule.GetInstance(Session);
            // The CP zone definition is fetched once and used for every overtime zone added below.
            var strefa = KalendModule.GetInstance(Session).DefinicjeStref.WgKodu["CP"].FirstOrDefault();
            using (var trans = Session.Logout(true))
            {
                var result = excelReader.AsDataSet();
                // Only a workbook with exactly one sheet, holding a header plus at least one data
                // row, is processed. Otherwise nothing is imported, no error is flagged and the
                // commit below still runs.
                if (result.Tables.Count == 1)
                {
                    var firstTable = result.Tables[0];
                    if (firstTable.Rows.Count >= 2)
                    {
                        var ordinalNumber = 0;
                        foreach (DataRow row in firstTable.Rows)
                        {
                            // ordinalNumber equals the row's zero-based position in the sheet, so
                            // the header at 0 is skipped and error messages number the data rows
                            // from 1.
                            if (ordinalNumber == 0)
                            {
                                ordinalNumber++;
                                continue;
                            }

                            try
                            {
                                // Rows with an empty code are skipped; ordinalNumber still
                                // advances, so later error messages name the right row.
                                if (string.IsNullOrEmpty(row[0].ToString()))
                                {
                                    ordinalNumber++;
                                    continue;
                                }
                                // A missing employee throws, so the catch below marks the row as
                                // an error, which keeps the whole import from being committed.
                                var pracownik = kadryModul.Pracownicy.WgKodu[row[0].ToString()] ??
                                                throw new Exception($"Brak pracownika o kodzie {row[0]} w programie!");
                                var dataOD = DateTime.Parse(row[1].ToString());
                                var dataDo = DateTime.Parse(row[2].ToString());
                                // The amount must be H:MM text. A value without a colon throws on
                                // time[1] and counts as an error.
                                var time = row[3].ToString().Split(':');
                                // Minute values above 60 are only logged and the row is skipped.
                                // Unlike thrown errors, this does not prevent the commit.
                                if (int.Parse(time[1]) > 60)
                                {
                                    Trace.WriteLine(
                                        $"U pracownika o kodzie: {pracownik.Kod}, wartość czasu jest niepoprawina",
                                        "Błędy import nadgodzin");
                                    ordinalNumber++;
                                    continue;
                                }

                                var czasPracy = new Time(int.Parse(time[0]), int.Parse(time[1]));
                                var success = false;
                                // A zero or empty amount adds nothing and is reported as not
                                // imported.
                                if (czasPracy > Time.Empty)
                                {
                                    FromTo okresPracownika = new FromTo(dataOD, dataDo);
                                    // Both calculators are loaded for the row's period, and the
                                    // plan calculator supplies each day's definition and so its
                                    // day type.
                                    var kalkPlanu = new KalkulatorPlanu(pracownik);
                                    var kalkPracy = new KalkulatorPracy(kalkPlanu);
                                    kalkPlanu.LoadOkres(okresPracownika);
                                    kalkPracy.LoadOkres(okresPracownika);

                                    // Days are tried in order and the loop breaks after the first
                                    // day that gets the zone, so the whole amount lands on a
                                    // single day. A period with no eligible day leaves success
                                    // false.
                                    foreach (Date iterWdniu in okresPracownika)
                                    {
                                        var typDnia = kalkPlanu[iterWdniu]
                                            .Definicja.Typ;
                                        if (pracownik.NieobecnośćWgDaty(iterWdniu) != null) continue;
                                        var okresEtatu = pracownik[iterWdniu]
                                            .Etat.Okres;
                                        if (!okresEtatu.Contains(iterWdniu) || typDnia 
                                            != TypDnia.Pracy) continue;

                                        var dzienKalend = (DzienPlanu)pracownik.DniPlanu[iterWdniu];
                                        var dzienPracy = pracownik.DniPracy[iterWdniu];

                                        // A missing plan day is created and given the definition
                                        // the employee's calculator computes for that date, so
                                        // that its zones can be copied below.
                                        if (dzienKalend == null)
                                        {
                                            dzienKalend = new DzienPlanu(pracownik, iterWdniu);
                                            KalendModule.GetInstance(Session).DniKalendarza.AddRow(dzienKalend);
                                            var definicjaDniaKalend = new KalkulatorPracownika(pracownik).KalkPlanu[
                                                iterWdniu].Definicja;
                                            dzienKalend.Definicja = definicjaDniaKalend;
                                        }

                                        if (dzienPracy == null)
                                        {
                                            dzienPracy = new DzienPracy(pracownik, iterWdniu);
                                            KalendModule.GetInstance(Session).DniPracy.AddRow(dzienPracy);
                                            // A new work day starts as a copy of the plan day's
                                            // zones, setting only the fields that are not
                                            // read-only on the source, so the CP zone is added on
                                            // top of the planned hours.
                                            foreach (var strefaKalend in dzienKalend.Strefy)
                                            {
                                                var strefaPracy = new StrefaPracy(dzienPracy);
                                                KalendModule.GetInstance(Session).StrefyPracy.AddRow(strefaPracy);
                                                strefaPracy.Definicja = strefaKalend.Definicja;
                                                if (!strefaKalend.Praca.IsReadOnlyCzas())
                                                    strefaPracy.Praca.Czas =
                                                        strefaKalend.Praca.Czas;
                                                if (!strefaKalend.Praca.IsReadOnlyOdGodziny())
                                                    strefaPracy.Praca.OdGodziny =
                                                        strefaKalend.Praca.OdGodziny;
                                                if (!strefaKalend.Praca.IsReadOnlyDoGodziny())
                                                    strefaPracy.Praca.DoGodziny =
                                                        strefaKalend.Praca.DoGodziny;
                                            }

                                            var strefaPracyNadgodzin = new StrefaPracy(dzienPracy);
                                            KalendModule.GetInstance(Session).StrefyPracy.AddRow(strefaPracyNadgodzin);
                                            strefaPracyNadgodzin.Definicja = strefa;
                                            strefaPracyNadgodzin.Praca.Czas += czasPracy;
                                            success = true;
                                            Trace.WriteLine(
                                                $"U pracownika o kodzie: {pracownik.Kod}, nadgodziny zostały zaimportowane na dzień {iterWdniu} w ilości{czasPracy}",
                                                "Poprawny import nadgodzin");
                                            break;
                                        }


                                        // An existing work day keeps its zones and only receives
                                        // the CP zone.
                                        var strefaImportedNadgodzen = new StrefaPracy(dzienPracy);
                                        KalendModule.GetInstance(Session).StrefyPracy.AddRow(strefaImportedNadgodzen);
                                        strefaImportedNadgodzen.Definicja = strefa;
                                        strefaImportedNadgodzen.Praca.Czas += czasPracy;
                                        success = true;
                                        Trace.WriteLine(
                                            $"U pracownika o kodzie: {pracownik.Kod}, nadgodziny zostały zaimportowane na dzień {iterWdniu} w ilości{czasPracy}",
                                            "Poprawny import nadgodzin");
                                        break;
                                    }
                                }

                                if (!success)
                                    Trace.WriteLine(
                                        $"U pracownika o kodzie: {pracownik.Kod}, nadgodziny nie zostały zaimportowane",
                                        "Błędy import nadgodzin");
                            }
                            catch (Exception e)
                            {
                                // The error flag only gates the commit; later rows are still
                                // processed and logged.
                                isError = true;
                                Trace.WriteLine($"Błąd w wierszu {ordinalNumber}. Szczegóły {e.Message}",
                                    "Import nadgodzin");
                            }

                            // Runs after both successful and failed rows, keeping ordinalNumber
                            // aligned with the sheet row index.
                            ordinalNumber++;
                        }
                    }
                }

                // CommitUI runs only if no row threw; otherwise the transaction ends with the
                // using block without a commit.
                if (!isError)
                {
                    trans.CommitUI();
                    Trace.WriteLine("Zakończono wczytywanie danych", "Import nadgodzin");
                }
                else
                    Trace.WriteLine("Dane nie zostały zapisane", "Import nadgodzin");
            }
        }
        finally
        {
            // Closes the reader even when the import throws; the stream is disposed afterwards by
            // its using declaration.
            excelReader.Close();
        }

        // Success and row errors are reported only through Trace output, not through the return
        // value.
        return null;
    }
}
