/*
 * Registers an action on employees that converts overtime zones for each selected employee over
 * the settlement period that contains the chosen date. Each employee is handled in two fresh
 * sessions opened from a cloned context. In the first, the action checks that no open WSO workflow
 * overlaps the period, gathers NDO and ONG zones, hands them to ZamianaNadgodzin, then commits and
 * saves. The second marks every work day of the period as changed and saves again. An employee
 * with an open WSO is logged and skipped, and one log and a progress value cover the whole run.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Workflow;

[assembly: Worker(typeof(dorbenor.tools.Workers.ZamianaStref.ZmianaStrefWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers.ZamianaStref
{
    /// <summary>
    /// Parameters asked for before the action runs; the required Data picks each employee's
    /// settlement period.
    /// </summary>
    public class ZmianaStrefWorkerParams : ContextBase
    {
        public ZmianaStrefWorkerParams(Context context) : base(context)
        {
        }
        [Required]
        public Date Data { get; set; }
    }

    public class ZmianaStrefWorker
    {
        private const String StrefaNdo = "NDO";
        private const String StrefaOng = "ONG";
        private const String Anulowaniepracownik = "AnulowaniePracownik";
        /// <summary>
        /// Feature on a WSO workflow holding the date range it covers.
        /// </summary>
        private const String Okres = "Okres";

        [Context]
        public Context Context { get; set; }

        [Context]
        public ZmianaStrefWorkerParams Params { get; set; }

        /// <summary>
        /// Employees selected when the action starts; each one is processed separately.
        /// </summary>
        [Context]
        public Pracownik[] Pracownicy { get; set; }
        

        [Action("DorbeNor Tools\\Zmiana stref - nadgodziny",
            Description = "Zmiana stref nadgodzin dla okresu rozliczeniowego",
            Priority = 1000,
            Icon = ActionIcon.Zoom,
            Mode = ActionMode.SingleSession | ActionMode.ReadOnlySession)]
        public void PrzeniesienieStref()
        {
            // A single log gathers the lines for all employees, including those written by
            // ZamianaNadgodzin.
            Log mainLog = new Log("Zmianana Stref pracy", true);
            mainLog.WriteLine("---------------------------------------------------------------------------");
            mainLog.WriteLine("Zmianana Stref pracy Start");
            mainLog.WriteLine("---------------------------------------------------------------------------");

            // Counts handled employees for the progress value; it is raised on the skip path too,
            // so progress stays in step.
            int i = 0;
            foreach (Pracownik kpr in Pracownicy)
            {
                System.Diagnostics.Trace.Write("Przetwarzany pracownik: " + kpr, "Progress");
                // Each employee's sessions are opened from a context cloned for that employee's
                // session.
                var context = Context.Clone(kpr.Session);

                using (Session session = context.Login.CreateSession(false, false))
                {
                    // The employee is fetched into the new session so that edits are made and
                    // saved there.
                    var pracownik = session.Get(kpr);
                    using (ITransaction t = session.Logout(true))
                    {
                        // Period from the employee's overtime settlement rules, applied to
                        // Params.Data.
                        FromTo okres = pracownik.WyliczOkresRoliczeniowyNadgodzin(Params.Data);

                        mainLog.WriteLine("---------------------------------------------------------------------------");
                        mainLog.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko);
                        mainLog.WriteLine("Okres rozliczeniowy: " + okres);

                        // Leaves the first session without saving when any open WSO overlaps the
                        // period, and skips the recalculation session below for that employee.
                        if (!CzyZatwierdzoneWsoOkresWgWorkflow(okres, pracownik, mainLog))
                        {
                            i++;
                            continue;
                        }


                        // NDO zones are taken only when their DoPrzeniesienia feature is false;
                        // ONG zones are taken whatever that feature holds.
                        SubTable ndo = GetStrefy(StrefaNdo, pracownik, okres, false);
                        SubTable ong = GetStrefy(StrefaOng, pracownik, okres);




                        ZamianaNadgodzin zn = new ZamianaNadgodzin();
                        zn.ZamianaNadgodzinWorker(pracownik, okres, ndo, ong, session, t, mainLog);


                        // Commits what ZamianaNadgodzin left, and session.Save below writes it.
                        t.Commit();
                    }
                    session.Save();
                }

                // Opened after the first session was saved, so it reads the changed zones.
                using (Session session = context.Login.CreateSession(false, false))
                {
                    using (ITransaction t = session.Logout(true))
                    {
                        FromTo okres = kpr.WyliczOkresRoliczeniowyNadgodzin(Params.Data);
                        Pracownik pracownik = session.Get(kpr);
                        System.Diagnostics.Trace.Write("Przetwarzany pracownik: " + pracownik, "Progress");
                        foreach (Date date in okres)
                        {
                            // Dates without a work day are passed over.
                            DzienPracy dp = pracownik.DniPracy[date];
                            if (dp != null)
                            {
                                dp.OnChanged(true);
                                t.Commit();
                            }
                        }
                    }
                    session.Save();
                }
                // Integer percent before this employee is counted: with 4 employees the values are
                // 0, 25, 50, 75.
                System.Diagnostics.Trace.Write(100 * i / Pracownicy.Length, "Progress");
                i++;
            }
            mainLog.WriteLine("---------------------------------------------------------------------------");
            mainLog.WriteLine("Zmianana Stref pracy End");
            mainLog.WriteLine("---------------------------------------------------------------------------");
            // The value -1 ends the progress report.
            System.Diagnostics.Trace.Write(-1, "Progress");
        }

        /// <summary>
        /// Returns true only when no open WSO workflow linked to this employee has an Okres range
        /// that intersects the period. Otherwise it logs each such workflow, ordered by that range.
        /// A WSO that shares even one day with the period makes the result false.
        /// </summary>
        private bool CzyZatwierdzoneWsoOkresWgWorkflow(FromTo okres, Pracownik pracownik, Log log)
        {
            var workflowDef = WorkflowModule.GetInstance(Context).WFDefs.WgSymbolu["WSO"];

            // Workflows are tied to the employee through their AnulowaniePracownik feature and
            // must not be closed.
            RowCondition con = new FieldCondition.Equal("Features.AnulowaniePracownik", pracownik);
            con &= new FieldCondition.Equal("IsClosed", false);

            var wso =
                WorkflowModule.GetInstance(Context)
                    .WFWorkflows.WgWorkflowDefinition[workflowDef][con].Where(
                        w => w.Features.GetFromTo(Okres).IsIntersected(okres)).ToArray();

            if (wso.Any())
            {
                log.WriteLine($"W okresie rozliczeniowym {okres} pracownik nie ma zatwierdzonych wszystkich WSO :");
                foreach (var w in wso.OrderBy(x => x.Features.GetFromTo(Okres)))
                {
                    log.WriteLine($" - WSO numer {w.Number} z dnia {w.Data} za okres {w.Features.GetFromTo(Okres)}");
                }
            }

            return !wso.Any();
        }

        /// <summary>
        /// Zones with one definition code on this employee's days inside the period, narrowed
        /// further by the DoPrzeniesienia feature.
        /// </summary>
        private SubTable GetStrefy(string kod,Pracownik pracownik, FromTo okres, bool doPrzeniesienia)
        {
            RowCondition warunek = new FieldCondition.Equal("Definicja.Kod", kod);
            warunek &= new FieldCondition.Equal("Dzien.Pracownik", pracownik);
            warunek &= new FieldCondition.Contain("Dzien.Data", okres);
            warunek &= new FieldCondition.Equal("Features.DoPrzeniesienia", doPrzeniesienia);

            return KalendModule.GetInstance(Context).StrefyPracy.WgDefinicja[warunek];
        }

        /// <summary>
        /// Same query as the overload above, without the DoPrzeniesienia filter.
        /// </summary>
        private SubTable GetStrefy(string kod, Pracownik pracownik, FromTo okres)
        {
            RowCondition warunek = new FieldCondition.Equal("Definicja.Kod", kod);
            warunek &= new FieldCondition.Equal("Dzien.Pracownik", pracownik);
            warunek &= new FieldCondition.Contain("Dzien.Data", okres);

            return KalendModule.GetInstance(Context).StrefyPracy.WgDefinicja[warunek];
        }
    }
}
