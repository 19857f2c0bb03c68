/*
 * Registers an action on employees that turns private-exit time not worked off into zones of
 * another definition, over each employee's settlement period for the chosen date. Each selected
 * employee gets two fresh sessions from a cloned context. The first checks open WSO workflows,
 * gathers WP and OWP zones, runs ZamianaWyjsciaPrywatne with its transaction, then commits and
 * saves. The second touches every work day of the period and saves again. Employees whose period
 * overlaps an open WSO are logged and left untouched, and a shared log and a progress value track
 * the run.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Workflow;

[assembly: Worker(typeof(dorbenor.tools.Workers.ZamianaStref.ZmianaStrefWyjscieWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers.ZamianaStref
{
    /// <summary>
    /// Parameters asked for before the action; the required Data decides which settlement period
    /// applies to each employee.
    /// </summary>
    public class ZmianaStrefWyjscieWorkerParams : ContextBase
    {
        public ZmianaStrefWyjscieWorkerParams(Context context) : base(context)
        {
        }
        [Required]
        public Date Data { get; set; }
    }

    public class ZmianaStrefWyjscieWorker
    {
        private const String StrefaWp = "WP";
        private const String StrefaOwp = "OWP";
        private const String Anulowaniepracownik = "AnulowaniePracownik";
        /// <summary>
        /// Feature on a WSO workflow that holds the date range it covers.
        /// </summary>
        private const String Okres = "Okres";

        [Context]
        public Context Context { get; set; }

        [Context]
        public ZmianaStrefWyjscieWorkerParams Params { get; set; }

        /// <summary>
        /// Employees selected for the action; they are processed one after another.
        /// </summary>
        [Context]
        public Pracownik[] Pracownicy { get; set; }
        

        [Action("DorbeNor Tools\\Zmiana stref - wyjscie prywatne",
            Description = "Zmiana stref wyjść prywatnych dla okresu rozliczeniowego",
            Priority = 1000,
            Icon = ActionIcon.Zoom,
            Mode = ActionMode.SingleSession | ActionMode.ReadOnlySession)]
        public void PrzeniesienieStref()
        {
            // One log for the whole run; ZamianaWyjsciaPrywatne writes its per-day lines into it
            // too.
            Log mainLog = new Log("Zmianana Stref pracy", true);
            mainLog.WriteLine("---------------------------------------------------------------------------");
            mainLog.WriteLine("Zmianana Stref pracy Start");
            mainLog.WriteLine("---------------------------------------------------------------------------");

            // Number of employees handled, used for progress; it also grows when an employee is
            // skipped.
            int i = 0;
            foreach (Pracownik kpr in Pracownicy)
            {
                System.Diagnostics.Trace.Write("Przetwarzany pracownik: " + kpr, "Progress");
                // Both sessions for this employee are created from this cloned context.
                var context = Context.Clone(kpr.Session);

                using (Session session = context.Login.CreateSession(false, false))
                {
                    // Brings the employee into the new session so that edits land in that session.
                    var pracownik = session.Get(kpr);
                    using (ITransaction t = session.Logout(true))
                    {
                        // Overtime settlement period of the employee that covers Params.Data.
                        FromTo okres = pracownik.WyliczOkresRoliczeniowyNadgodzin(Params.Data);

                        mainLog.WriteLine("---------------------------------------------------------------------------");
                        mainLog.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko);
                        mainLog.WriteLine("Okres rozliczeniowy: " + okres);


                        // An open WSO overlapping the period skips the conversion and the save of
                        // this session, and the recalculation session for the employee too.
                        if (!CzyZatwierdzoneWsoOkresWgWorkflow(okres, pracownik, mainLog))
                        {
                            i++;
                            continue;
                        }
                        
                        // WP zones count only with DoPrzeniesienia false, while every OWP zone in
                        // the period is taken.
                        SubTable wp = GetStrefy(StrefaWp, pracownik, okres, false);
                        SubTable owp = GetStrefy(StrefaOwp, pracownik, okres);

                        ZamianaWyjsciaPrywatne zwp = new ZamianaWyjsciaPrywatne();
                        zwp.ZamianaWyjscPrywatnychWorker(pracownik, okres, wp, owp, session, t, mainLog);
                        // ZamianaWyjsciaPrywatne commits each zone edit itself; this commit closes
                        // the transaction's work before session.Save.
                        t.Commit();
                    }
                    session.Save();
                }

                // Opened only after the first session was saved, so it sees the converted zones.
                using (Session session = context.Login.CreateSession(false, false))
                {
                    using (ITransaction t = session.Logout(true))
                    {
                        FromTo okres = kpr.WyliczOkresRoliczeniowyNadgodzin(Params.Data);
                        Pracownik pracownik = session.Get(kpr);
                        System.Diagnostics.Trace.Write("Przetwarzany pracownik: " + pracownik, "Progress");
                        foreach (Date date in okres)
                        {
                            // Dates without a work day are skipped.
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
                // Integer percent done before this employee is counted; 3 employees give 0, 33,
                // 66.
                System.Diagnostics.Trace.Write(100 * i / Pracownicy.Length, "Progress");
                i++;
            }
            mainLog.WriteLine("---------------------------------------------------------------------------");
            mainLog.WriteLine("Zmianana Stref pracy End");
            mainLog.WriteLine("---------------------------------------------------------------------------");
            // The value -1 closes the progress report.
            System.Diagnostics.Trace.Write(-1, "Progress");
        }


        /// <summary>
        /// True only when no open WSO workflow linked to the employee has an Okres range that
        /// intersects the period. Otherwise it lists each such workflow in the log, sorted by that
        /// range. One shared day between the range and the period is enough to give false.
        /// </summary>
        private bool CzyZatwierdzoneWsoOkresWgWorkflow(FromTo okres, Pracownik pracownik, Log log)
        {
            var workflowDef = WorkflowModule.GetInstance(Context).WFDefs.WgSymbolu["WSO"];

            // Workflows are linked to the employee by their AnulowaniePracownik feature and must
            // still be open.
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
        /// Zones with the given definition code on this employee's days in the period, also
        /// filtered by DoPrzeniesienia.
        /// </summary>
        private SubTable GetStrefy(string kod, Pracownik pracownik, FromTo okres, bool doPrzeniesienia)
        {
            RowCondition warunek = new FieldCondition.Equal("Definicja.Kod", kod);
            warunek &= new FieldCondition.Equal("Dzien.Pracownik", pracownik);
            warunek &= new FieldCondition.Contain("Dzien.Data", okres);
            warunek &= new FieldCondition.Equal("Features.DoPrzeniesienia", doPrzeniesienia);

            return KalendModule.GetInstance(Context).StrefyPracy.WgDefinicja[warunek];
        }

        /// <summary>
        /// Same selection as the overload above, with no DoPrzeniesienia filter.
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
