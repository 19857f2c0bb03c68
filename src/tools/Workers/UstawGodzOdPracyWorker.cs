/*
 * Reads a spreadsheet of employees, dates and start times and rewrites each listed day's work
 * zones so that work begins at the given hour. Rows are grouped by employee, and each employee is
 * handled in a separate nested session that is committed and saved on its own. Before any changes
 * are made for an employee, their work calculator is loaded once for that employee's date range.
 * For each day the total work time and any LB break come from the plan day, then the calendar day,
 * then the calendar's default day definition. The old PN and LB zones are replaced by one PN zone,
 * or by PN, LB, PN zones when a break applies.
 */
using dorbenor.tools.Dto;
using dorbenor.tools.ExcelObject;
using dorbenor.tools.UI.Params;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System.Diagnostics;
[assembly: Worker(typeof(dorbenor.tools.Workers.UstawGodzOdPracyWorker), typeof(DzienPracy))]
namespace dorbenor.tools.Workers
{
    /// <summary>
    /// Worker registered on DzienPracy; the imported rows, not the selected records, decide which
    /// days change.
    /// </summary>
    public class UstawGodzOdPracyWorker
    {

        [Context]
        public Session Session { get; set; }

        /// <summary>
        /// Supplies Plik, the spreadsheet path read by GetListFromExcel.
        /// </summary>
        [Context]
        public PlikParams Params { get; set; }

        [Action("DorbeNor Tools\\Ustaw godzine rozpoczecia pracy",
        Mode = ActionMode.SingleSession | ActionMode.ConfirmSave)]
        public void UstawGodzineOd()
        {
            // Grouping by Pracownik lets one nested session and one calculator load serve all rows
            // of the same employee.
            var pracownicy = GetListFromExcel().GroupBy(x => x.Pracownik);

            foreach (var item in pracownicy)
            {
                // Because each employee gets a separate session that is saved at the end of its
                // iteration, employees processed before a failure stay saved.
                using (Session nested = Session.Login.CreateSession(false, false))
                {
                    using (ITransaction t = nested.Logout(true))
                    {
                        Pracownik p = (Pracownik)nested[item.Key];
                        var kalkulatorPracy = p.Czasy.KalkPracy;
                        // The period spans the earliest to the latest date in this employee's
                        // rows, for example rows for the 3rd and the 10th load the 3rd to the
                        // 10th, so every indexed day below is inside it.
                        kalkulatorPracy.LoadOkres(new FromTo(item.Min(x => x.Data), item.Max(x => x.Data)));

                        var moduleKalend = KalendModule.GetInstance(nested);
                        // Declared outside the day loop, but it is only read when czyLb is true,
                        // and every branch that sets czyLb also sets it for the current day.
                        Time czasLb = Time.Zero;
                        foreach (var g in item)
                        {
                            var czyLb = false;
                            Time czasPraca = Time.Zero;
                            var dzienKalkulatora = kalkulatorPracy[g.Data];

                            // Days the calculator does not mark as work days are only logged and
                            // left unchanged.
                            if (dzienKalkulatora.Definicja.Typ != TypDnia.Pracy)
                            {
                                Trace.WriteLine($"Nie zmieniono godziny rozpoczecia pracy. Pracownik: {p} Data: {g.Data} - Dzien nie jest dniem pracy", "LOG ZMIANA ROZPOCZECIA PRACY");
                                continue;
                            }

                            // A plan day takes precedence; its work time is used as is, without
                            // scaling.
                            if (p.DniPlanu[g.Data] is DzienPlanu dp)
                            {
                                if (dp.Strefy.Any(x => x.Definicja.Kod == "LB"))
                                {
                                    czyLb = true;
                                    czasLb = dp.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas;
                                }
                                czasPraca = dp.Praca.Czas;
                            }
                            else if (p[g.Data].Etat.Kalendarz.Dni[g.Data] is DzienKalendarza dk)
                            {
                                if (dk.Strefy.Any(x => x.Definicja.Kod == "LB"))
                                {
                                    czasPraca = dk.Praca.Czas;
                                    czasLb = dk.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas;
                                    czyLb = true;
                                }
                                else
                                {
                                    // Without a break, calendar time is scaled by the employment
                                    // fraction, for example 8:00 × 0.5 gives 4:00; the LB branch
                                    // above keeps the unscaled time.
                                    czasPraca = dk.Praca.Czas * p[g.Data].Etat.Zaszeregowanie.Wymiar;
                                }
                            }
                            else
                            {
                                // Fallback when the calendar has no row for the date: its default
                                // day definition, scaled the same way.
                                var dprac = p[g.Data].Etat.Kalendarz.DefinicjaDnia;
                                czyLb = dprac.Strefy.Any(x => x.Definicja.Kod == "LB");
                                if (czyLb)
                                {
                                    czasLb = dprac.Strefy.FirstOrDefault(x => x.Definicja.Kod == "LB").Czas;
                                }
                                czasPraca = dprac.Praca.Czas * p[g.Data].Etat.Zaszeregowanie.Wymiar;
                            }

                            // An existing work day keeps its other zones; only PN and LB are
                            // removed, so rerunning the import does not stack duplicate zones.
                            var dzienPracy = p.DniPracy[g.Data];
                            if (dzienPracy != null)
                            {
                                foreach (StrefaPracy sp in dzienPracy.Strefy)
                                {
                                    if (sp.Definicja.Kod == "PN" || sp.Definicja.Kod == "LB")
                                    {
                                        sp.Delete();
                                    }

                                }
                            }
                            else
                            {
                                // With no work day yet, one is created and registered before zones
                                // are attached to it.
                                dzienPracy = new DzienPracy(p, g.Data);
                                moduleKalend.DniPracy.AddRow(dzienPracy);
                            }
                            // The worked zones use the PN definition, the break in the middle LB.
                            var definicjaStrefy = moduleKalend.DefinicjeStref.WgKodu["PN"].FirstOrDefault();

                            // With a break, work time is split evenly around it; for a start of
                            // 7:00, 8:00 of work and a 0:30 LB this gives PN 7:00–11:00, LB
                            // 11:00–11:30 and PN 11:30–15:30.
                            if (czyLb)
                            {
                                StrefaPracy sp1 = new StrefaPracy(dzienPracy);
                                moduleKalend.StrefyPracy.AddRow(sp1);
                                sp1.Definicja = definicjaStrefy;
                                sp1.Praca.OdGodziny = g.OdGodzinaPraca;
                                sp1.Praca.Czas = czasPraca / 2;

                                StrefaPracy sp = new StrefaPracy(dzienPracy);
                                moduleKalend.StrefyPracy.AddRow(sp);
                                sp.Definicja = moduleKalend.DefinicjeStref.WgKodu["LB"].FirstOrDefault();
                                // Each zone starts where the previous one ends, so the three zones
                                // adjoin with no gap; this needs sp1's time set first.
                                sp.Praca.OdGodziny = sp1.Praca.DoGodziny;
                                sp.Praca.Czas = czasLb;

                                StrefaPracy sp2 = new StrefaPracy(dzienPracy);
                                moduleKalend.StrefyPracy.AddRow(sp2);
                                sp2.Definicja = definicjaStrefy;
                                sp2.Praca.OdGodziny = sp.Praca.DoGodziny;
                                sp2.Praca.Czas = czasPraca / 2;
                            }
                            else
                            {
                                // Without a break, a single PN zone covers the whole work time
                                // from the imported start hour.
                                StrefaPracy sp = new StrefaPracy(dzienPracy);
                                moduleKalend.StrefyPracy.AddRow(sp);
                                sp.Definicja = definicjaStrefy;
                                sp.Praca.OdGodziny = g.OdGodzinaPraca;
                                sp.Praca.Czas = czasPraca;
                            }
                        }
                        // The transaction is committed first and the nested session is then saved,
                        // which writes this employee's changes.
                        t.Commit();
                    }
                    nested.Save();
                }
            }
        }

        /// <summary>
        /// Converts every worksheet row into a GodzinaRozpoczecia bound to the outer session;
        /// nested sessions later reload the employee by its key.
        /// </summary>
        private IEnumerable<GodzinaRozpoczecia> GetListFromExcel()
        {
            try
            {
                var excel = new ExcelData(Params.Plik);
                var excelWorksheet = excel.GetExcelWorkSheet();
                List<GodzinaRozpoczecia> todoList = new List<GodzinaRozpoczecia>();
                foreach (System.Data.DataRow row in excelWorksheet.Rows)
                {
                    todoList.Add(new GodzinaRozpoczecia(Session, row));
                }
                return todoList;
            }
            catch (Exception ex)
            {
                // Any read or conversion error aborts the whole action before anything is changed;
                // only the original message text is kept.
                throw new Exception("Bład podczas wczytywania danych z pliku excela: " + ex.Message);
            }
        }
    }
}
