/*
 * Runs, from a user action on selected employees, the overtime zone conversion for the settlement
 * period that contains Params.Data. For each employee it opens a session and a transaction and
 * cuts the period at the end of employment. It then selects NDO zones whose DoPrzeniesienia
 * feature is false and all ONG zones, hands them to ZamianaNadgodzin, commits and saves. A second
 * session re-triggers every work day of the period through OnChanged, and progress is written to
 * Trace under the Progress category.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System.Diagnostics;

[assembly: Worker(typeof(dorbenor.tools.Workers.ZamianaStrefNorlador.ZmianaStrefWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class ZmianaStrefWorker
    {
        private const string StrefaNdo = "NDO";
        private const string StrefaOng = "ONG";

        [Context]
        public Context Context { get; set; }

        [Context]
        public ZmianaStrefWorkerParams Params { get; set; }

        [Context]
        public Pracownik[] Pracownicy { get; set; }

        [Action("DorbeNor Tools\\NORLADOR\\Zmiana stref - nadgodziny",
            Description = "Zmiana stref nadgodzin dla okresu rozliczeniowego",
            Priority = 1000,
            Icon = ActionIcon.RedStone,
            Mode = ActionMode.Progress)]
        public void PrzeniesienieStref()
        {
            Log log = new Log("Zmianana Stref pracy", true);
            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana Stref pracy Start");
            log.WriteLine("---------------------------------------------------------------------------");
            int i = 0;
            foreach (var pracownik in Pracownicy)
            {
                // i is raised only at the end of the loop body, so Pracownicy[i] is the current
                // employee.
                Trace.Write($"Przetwarzany pracownik: {Pracownicy[i]}", "Progress");
                //lista pracowników do przetworzenia
                var context = Context.Clone(pracownik.Session);
                using (var session = context.Login.CreateSession(false, false))
                {
                    // Works on the employee's row loaded in the new session rather than on the
                    // passed-in row.
                    var workPracownik = session.Modules.Kadry.Pracownicy[pracownik.ID];

                    // rozpoczęcie transakcji
                    using (var trans = session.Logout(true))
                    {
                        var okres = workPracownik.WyliczOkresRoliczeniowyNadgodzin(Params.Data);

                        // If employment ends before the computed period does, the period is cut to
                        // end on the last day of employment; a later end leaves the period
                        // unchanged.
                        Date toData = workPracownik[Params.Data].Etat.Okres.To;
                        if (toData < okres.To)
                        {
                            okres = new FromTo(okres.From, toData);
                        }

                        log.WriteLine("---------------------------------------------------------------------------");
                        log.WriteLine("Pracownik: " + workPracownik.Kod + " : " + workPracownik.ImięNazwisko);
                        log.WriteLine("Okres rozliczeniowy: " + okres.ToString());

                        //strefy do przeniesienia
                        SubTable sTStrefy = GetStrefy(StrefaNdo, workPracownik, okres, false);
                        //strefy wybrane za datę rozliczenia o dacie:
                        SubTable sTStrefyOng = GetStrefy(StrefaOng, workPracownik, okres);
                        new ZamianaNadgodzin().ZamianaNadgodzinWorker(workPracownik, okres, sTStrefy, sTStrefyOng, session, trans, log);
                        trans.Commit();
                    }
                    // The session is saved only after its transaction has been committed and
                    // disposed.
                    session.Save();
                }

                using (var session = context.Login.CreateSession(false, false))
                {
                    using (var trans = session.Logout(true))
                    {
                        //odświeżenie danych dziennych
                        FromTo okres = pracownik.WyliczOkresRoliczeniowyNadgodzin(this.Params.Data);
                        
                        var workPracownik = session.Modules.Kadry.Pracownicy[pracownik.ID];
                        Trace.Write("Przetwarzany pracownik: " + workPracownik, "Progress");
                        
                        foreach (Date date in okres)
                        {
                            DzienPracy dzienPracy = workPracownik.DniPracy[date];
                            // Dates without a work-day row are skipped, and each refreshed day is
                            // committed on its own.
                            if (dzienPracy != null)
                            {
                                dzienPracy.OnChanged(true);
                                trans.Commit();
                            }
                        }
                    }
                    session.Save();
                }

                // % do paska postepu
                Trace.Write(100 * i / Pracownicy.Length, "Progress");
                i++;
            }
            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana Stref pracy End");
            log.WriteLine("---------------------------------------------------------------------------");
            Trace.Write(-1, "Progress");
        }

        /// <summary>
        /// Selects zones with the given code on the employee's days within the period whose
        /// DoPrzeniesienia feature equals doPrzeniesienia; the table is read through the worker's
        /// Context.
        /// </summary>
        private SubTable GetStrefy(string kod, Pracownik pracownik, FromTo okres, bool doPrzeniesienia)
        {
            // definiowanie filtrów 
            // para pracownik definicja strefy
            RowCondition filter = new FieldCondition.Equal("Definicja.Kod", kod);
            filter &= new FieldCondition.Equal("Dzien.Pracownik", pracownik);
            filter &= new FieldCondition.Contain("Dzien.Data", okres);
            filter &= new FieldCondition.Equal("Features.DoPrzeniesienia", doPrzeniesienia);

            return KalendModule.GetInstance(Context).StrefyPracy.WgDefinicja[filter];
        }

        /// <summary>
        /// Same selection without the DoPrzeniesienia condition, so every zone with that code in
        /// the period is returned.
        /// </summary>
        private SubTable GetStrefy(string kod, Pracownik pracownik, FromTo okres)
        {
            // definiowanie filtrów 
            // para pracownik definicja strefy
            RowCondition filter = new FieldCondition.Equal("Definicja.Kod", kod);
            filter &= new FieldCondition.Equal("Dzien.Pracownik", pracownik);
            filter &= new FieldCondition.Contain("Dzien.Data", okres);

            return KalendModule.GetInstance(Context).StrefyPracy.WgDefinicja[filter];
        }
    }

    /// <summary>
    /// Parameters of the action; the required Data picks the settlement period through
    /// WyliczOkresRoliczeniowyNadgodzin.
    /// </summary>
    public class ZmianaStrefWorkerParams : ContextBase
    {
        public ZmianaStrefWorkerParams(Context context) : base(context)
        {
        }

        [Required]
        public Date Data { get; set; }
    }
}
