/*
 * Imports worked hours per employee and day from a spreadsheet and rewrites the matching work days
 * as PN zones, optionally split around an LB zone. GetListFromExcel turns each sheet row into a
 * DzienImport, whose StringToTime parses the start and duration cells. Import then walks that list
 * inside one transaction of a separately created session. For each row it finds the employee,
 * skips absences and days holding zones other than PN or LB, clears deletable zones, and works out
 * a default start and LB length from the plan day, the calendar day or the calendar's day
 * definition. It then adds the new zones, and the session is saved once after the transaction
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using dorbenor.tools.ExcelObject;
using dorbenor.tools.UI.Params;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

[assembly: Worker(typeof(dorbenor.tools.Workers.ImportCreateDzienWorker), typeof(DzienPracy))]
namespace dorbenor.tools.Workers;

public class ImportCreateDzienWorker
{
    /// <summary>
    /// Supplies the spreadsheet path that GetListFromExcel reads through Params.Plik.
    /// </summary>
    [Context] public ImportStrefParams Params { get; set; }

    /// <summary>
    /// Only its Login is used here; all changes go to the separate session opened in Import.
    /// </summary>
    [Context] public Session Session { get; set; }

    [Action("DorbeNor Tools\\Import dni pracy", Mode = ActionMode.ConfirmSession)]
    public void Import()
    {
        // The whole sheet is read and parsed before any session is opened, so a row with an
        // unparsable date or time aborts the import before anything is changed.
        var listOfWorkTimes = GetListFromExcel();
        // A fresh session from the same login does the writing, and session.Save at the end
        // persists it, not the context Session.
        using (var session = Session.Login.CreateSession(false, false))
        {
            KadryModule kadryModule = KadryModule.GetInstance(session);
            var        kalendModule = KalendModule.GetInstance(session);
            using (var trans = session.Logout(true))
            {
                foreach (var iter in listOfWorkTimes.ToList())
                {
                    // isLb and czasLb record whether the day gets an LB zone and how long it is.
                    // They are reset for each row and filled either from a deleted LB zone or
                    // later from the plan or calendar.
                    var isLb      = false;
                    var czasLb = Time.Zero;
                    var pracownik = kadryModule.Pracownicy.WgKodu[iter.Kod];
                    if (pracownik == null)
                    {
                        Trace.WriteLine("Brak pracownika o kodzie " + iter.Kod + " w programie!",
                            "Informacje import stref");
                        continue;
                    }

                    // Days with any absence are left untouched, so the import never writes zones
                    // over a recorded absence.
                    if (pracownik.NieobecnośćWgDaty(iter.Date) != null)
                    {
                        Trace.WriteLine(
                            $"U pracownika o kodzie: {pracownik.Kod}, w dniu {iter.Date} jest nieobecnosc ",
                            "Informacje import stref");
                        continue;
                    }


                    var dzienPracy = pracownik.DniPracy[iter.Date];

                    // A missing work day is created and registered so that zones can be attached
                    // below; there are then no old zones to clear.
                    if (dzienPracy == null)
                    {
                        dzienPracy = new DzienPracy(pracownik, iter.Date);
                        kalendModule.DniPracy.AddRow(dzienPracy);
                    }
                    else
                    {
                        // A day that already has a zone coded other than PN or LB is skipped as a
                        // whole, so only days made of PN and LB zones are rewritten.
                        if (dzienPracy.Strefy.Any(x => x.Definicja.Kod != "PN" && x.Definicja.Kod != "LB"))
                        {
                            Trace.WriteLine(
                                $"U pracownika o kodzie;{pracownik}; {iter.Date} jest inna strefa niz PN i LB",
                                "Informacje import stref");
                            continue;
                        }


                        foreach (var itdzien in dzienPracy.Strefy)
                        {
                            // Only deletable zones are removed. An LB zone removed here keeps its
                            // length, which then takes precedence over the plan and calendar
                            // lookups below.
                            if (itdzien.GetCanDelete())
                            {
                                if (itdzien.Definicja.Kod == "LB")
                                {
                                    isLb      = true;
                                    czasLb = itdzien.Czas;
                                }

                                Trace.WriteLine(
                                    $"Usunieto strefe;{pracownik};{iter.Date};{itdzien.OdGodziny};{itdzien.Czas};{itdzien.Definicja.Kod}",
                                    "Informacje import stref");
                                itdzien.Delete();
                            }
                        }
                    }

                    // The start time and LB length fall back in order: the employee's plan day,
                    // then the day in the employment calendar, then that calendar's day
                    // definition. The LB lookup runs only if no LB zone was deleted above.
                    var dzienPlanu = (DzienPlanu)pracownik.DniPlanu[iter.Date];
                    var dzienKalendarza = (DzienKalendarza)pracownik[iter.Date].Etat.Kalendarz.Dni[iter.Date];
                    Time startTime;
                    if (dzienPlanu != null)
                    {
                        startTime = dzienPlanu.OdGodziny;
                        if (!isLb)
                        {
                            isLb = dzienPlanu.Strefy.Any(x => x.Definicja.Kod == "LB");
                            czasLb = isLb
                                ? dzienPlanu.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas
                                : Time.Empty;
                        }
                    }
                    else if (dzienKalendarza != null)
                    {
                        startTime = dzienKalendarza.OdGodziny;
                        if (!isLb)
                        {
                            isLb = dzienKalendarza.Strefy.Any(x => x.Definicja.Kod == "LB");
                            czasLb = isLb
                                ? dzienKalendarza.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas
                                : Time.Empty;
                        }
                    }
                    else
                    {
                        var definicjaDnia = pracownik[iter.Date].Etat.Kalendarz.DefinicjaDnia;
                        startTime = definicjaDnia.Praca.OdGodziny;
                        if (!isLb)
                        {
                            isLb = definicjaDnia.Strefy.Any(x => x.Definicja.Kod == "LB");
                            czasLb = isLb
                                ? definicjaDnia.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas
                                : Time.Empty;
                        }
                    }

                    var pnDefinition = kalendModule.DefinicjeStref.WgKodu["PN"].FirstOrDefault();
                    var item1 = new StrefaPracy(dzienPracy);
                    kalendModule.StrefyPracy.AddRow(item1);
                    item1.Definicja = pnDefinition;
                    // The first PN zone starts at the imported time, or at the fallback start when
                    // the cell was empty or zero. With LB it gets half the duration: 8:00 from
                    // 7:00 with a 0:30 LB gives PN 7:00–11:00, LB 11:00–11:30 and PN 11:30–15:30.
                    item1.Praca.OdGodziny = iter.OdGodziny.IsEmptyOrZero() ? startTime : iter.OdGodziny;
                    item1.Praca.Czas      = isLb ? iter.Czas / 2 : iter.Czas;

                    Trace.WriteLine(
                        $"Dodano strefe;{pracownik};{iter.Date};{item1.OdGodziny};{item1.Czas};{item1.Definicja}",
                        "Informacje import stref");
                    if (isLb)
                    {
                        var lbDefinition = kalendModule.DefinicjeStref.WgKodu["LB"].FirstOrDefault();
                        var item2        = new StrefaPracy(dzienPracy);
                        kalendModule.StrefyPracy.AddRow(item2);

                        item2.Definicja       = lbDefinition;
                        // Each following zone begins where the previous one ends, read from
                        // DoGodziny after Czas was set, so the zones follow one another without a
                        // gap.
                        item2.Praca.OdGodziny = item1.Praca.DoGodziny;
                        item2.Praca.Czas      = czasLb;

                        Trace.WriteLine(
                            $"Dodano strefe;{pracownik};{iter.Date};{item2.OdGodziny};{item2.Czas};{item2.Definicja}",
                            "Informacje import stref");

                        var item3 = new StrefaPracy(dzienPracy);
                        kalendModule.StrefyPracy.AddRow(item3);

                        item3.Definicja       = pnDefinition;
                        item3.Praca.OdGodziny = item2.Praca.DoGodziny;
                        item3.Praca.Czas      = iter.Czas / 2;

                        Trace.WriteLine(
                            $"Dodano strefe;{pracownik};{iter.Date};{item3.OdGodziny};{item3.Czas};{item3.Definicja}",
                            "Informacje import stref");
                    }

                    // Rows skipped by a continue above reach neither this commit nor any zone
                    // change.
                    trans.Commit();
                }
            }

            // The session is saved only after the transaction block has been left.
            session.Save();
        }
    }

    /// <summary>
    /// Columns are read by position: 0 employee code, 1 date, 2 start time, 3 duration. Every row
    /// of the worksheet becomes one DzienImport, and DateTime.Parse throws on a cell that is not a
    /// date.
    /// </summary>
    private IEnumerable<DzienImport> GetListFromExcel()
    {
        var      data  = new ExcelData(Params.Plik);
        DataTable table = data.GetExcelWorkSheet();
        List<DzienImport> listOfWorkTimes = new List<DzienImport>();
        foreach (DataRow iter in table.Rows)
        {
            var dzienExport = new DzienImport
            {
                Kod       = iter[0].ToString(),
                Date      = DateTime.Parse(iter[1].ToString() ?? string.Empty),
                OdGodziny = DzienImport.StringToTime(iter[2].ToString()),
                Czas      = DzienImport.StringToTime(iter[3].ToString())
            };
            listOfWorkTimes.Add(dzienExport);
        }

        return listOfWorkTimes;
    }
}

public class DzienImport
{
    public string Kod       { get; set; }
    public Date Date        { get; set; }
    public Time OdGodziny   { get; set; }
    public Time Czas        { get; set; }

    /// <summary>
    /// Accepts three shapes. Strings of five or more characters go through DateTime.TryParse and
    /// keep hour and minute, so "08:30" gives 8:30. A bare integer is whole hours, so "8" gives
    /// 8:00. Otherwise H:MM is split on the colon, so "7:30" gives 7:30. An empty string yields
    /// Time.Zero, which Import treats as no start time.
    /// </summary>
    public static Time StringToTime(string sdate)
    {
        if (sdate.Length >= 5)
        {
            // A long string that is not a date or time throws, which stops the whole import
            // because parsing happens before the session opens.
            if (!DateTime.TryParse(sdate, out var time)) throw new Exception("NIE DA RADY PARSOWAC WARTOSCI CZAS!!!!");
            return new Time(time.Hour, time.Minute);
        }

        if (int.TryParse(sdate, out var hourToInt)) return new Time(hourToInt, 0);
        if (string.IsNullOrEmpty(sdate))
            return Time.Zero;

        // Reached for short strings such as "7:30". A short non-numeric string without a colon
        // throws from int.Parse or from parts[1].
        var parts   = sdate.Split(':');
        var hours   = int.Parse(parts[0]);
        var minutes = int.Parse(parts[1]);
        return new Time(hours, minutes);
    }
}
