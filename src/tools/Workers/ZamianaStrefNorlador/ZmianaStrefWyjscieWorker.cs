/*
 * Runs, from a user action on selected employees, the conversion of private-exit time for the
 * settlement period that contains Params.Data. For each employee it opens a session and a
 * transaction, then selects WP zones whose DoPrzeniesienia feature is false and all OWP zones. It
 * passes them to ZamianaWyjsciaPrywatne, which commits through the same transaction, then commits
 * and saves. A second session re-triggers each work day of the period through OnChanged. Unlike
 * the overtime worker, this one does not cut the period at the end of employment.
 */
using System.Diagnostics;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;
using Soneta.Kalend;

[assembly: Worker(typeof(dorbenor.tools.Workers.ZamianaStrefNorlador.ZmianaStrefWyjscieWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class ZmianaStrefWyjscieWorker
    {
        private const string StrefaWp = "WP";
        private const string StrefaOwp = "OWP";

        [Context]
        public Context Context { get; set; }

        [Context]
        public ZmianaStrefWyjscieWorkerParams Params { get; set; }

        [Context]
        public Pracownik[] Pracownicy { get; set; }

        [Action("DorbeNor Tools\\NORLADOR\\Zmiana stref - wyjscie prywatne",
            Description = "Zmiana strefy wyjście prywatne dla okresu rozliczeniowego",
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
            foreach (Pracownik pracownik in Pracownicy)
            {
                // i is raised only at the end of the loop body, so Pracownicy[i] is the current
                // employee.
                Trace.Write("Przetwarzany pracownik: " + Pracownicy[i], "Progress");
                //lista pracowników do przetworzenia
                Context contextP = Context.Clone(pracownik.Session);
                using (Session sessionP = contextP.Login.CreateSession(false, false))
                {
                    // Works on the employee's row loaded in sessionP, so the zone changes below go
                    // through transP.
                    var pracownikP = sessionP.Modules.Kadry.Pracownicy[pracownik.ID];
                    using (var transP = sessionP.Logout(true))
                    {
                        FromTo okres = pracownikP.WyliczOkresRoliczeniowyNadgodzin(Params.Data);

                        log.WriteLine("---------------------------------------------------------------------------");
                        log.WriteLine("Pracownik: " + pracownikP.Kod + " : " + pracownikP.ImięNazwisko);
                        log.WriteLine("Okres rozliczeniowy: " + okres.ToString());

                        //strefy do przeniesienia
                        SubTable sTStrefy = GetStrefy(StrefaWp, pracownikP, okres, false);
                        //strefy wybrane za datę rozliczenia o dacie:
                        SubTable sTStrefyOwp = GetStrefy(StrefaOwp, pracownikP, okres);

                        ZamianaWyjsciaPrywatne zw = new ZamianaWyjsciaPrywatne();
                        zw.ZamianaWyjscPrywatnychWorker(pracownikP, okres, sTStrefy, sTStrefyOwp, sessionP, transP,log);

                        // ZamianaWyjsciaPrywatne has already committed after each zone change;
                        // this commit closes the outer transaction before sessionP is saved.
                        transP.Commit();
                    }
                    sessionP.Save();
                }

                using (Session session = contextP.Login.CreateSession(false, false))
                {
                    using (var trans = session.Logout(true))
                    {
                        // Recomputed from the original pracownik rather than pracownikP, with the
                        // same Params.Data.
                        FromTo okres = pracownik.WyliczOkresRoliczeniowyNadgodzin(Params.Data);
                        Pracownik workPracownik = session.Modules.Kadry.Pracownicy[pracownik.ID];
                        Trace.Write("Przetwarzany pracownik: " + workPracownik, "Progress");
                        //odświeżenie danych dziennych
                        foreach (Date dataDzienPracy in okres)
                        {
                            DzienPracy dzienPracy = workPracownik.DniPracy[dataDzienPracy];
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
    public class ZmianaStrefWyjscieWorkerParams : ContextBase
    {
        public ZmianaStrefWyjscieWorkerParams(Context context) : base(context)
        {
        }

        [Required]
        public Date Data { get; set; }
    }
}
