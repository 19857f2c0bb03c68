/*
 * Turns an employee's private-exit time that has not been worked off into zones of the ZWP
 * definition, starting from the last day of the period. The entry method sets the balance to the
 * summed WP zones minus the summed OWP zones it is given, then walks the days latest first. On
 * each eligible day ZmienWyjsciaPrywatne swaps whole WP zones, latest start first, or splits the
 * last one, and the converted time is taken off the balance. The entry method stores the
 * transaction in _transaction, which the zone-changing helpers commit after every change, so it
 * must run before them.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System;
using System.Collections;

namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class ZamianaWyjsciaPrywatne
    {
        private const string CechaZamiana = "WyjciePrywatneZmienione";
        private const string StrefaWyjsciePrywatneKod = "WP";
        private const string StrefaOdpracowanieWyjsciePrywatneKod = "OWP";
        private const string StrefaOdpracowanieWyjscieZamiana = "ZWP";

        private const string CechaOdGodziny = "OdGodziny";
        private const string CechaWso = "WeekSignOff";

        private ITransaction _transaction;

        public void ZamianaWyjscPrywatnychWorker(Pracownik pracownik, FromTo ft, SubTable wyjsciaprywatne, SubTable odpracowaneWyjsciaPrywatne,
            Session session, ITransaction trans, Log log)
        {
            _transaction = trans;
            // Fetched once per call and passed down as defOwp, so every swapped or added zone gets
            // the ZWP definition, not OWP.
            var defOwpZwp = KalendModule.GetInstance(session).DefinicjeStref.WgKodu[StrefaOdpracowanieWyjscieZamiana].CreateView().GetFirst();

            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana  wyjść prywatnych");
            log.WriteLine("---------------------------------------------------------------------------");

            if (wyjsciaprywatne.Count > 0)
            {
                Time wyjscia = SumujGodzinyZeStrefyPracy(wyjsciaprywatne);
                Time odWyjscia = SumujGodzinyZeStrefyPracy(odpracowaneWyjsciaPrywatne);

                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko + ", Okres: " + ft);

                log.WriteLine("Wyjścia prywatne: " + wyjscia.ToString());

                log.WriteLine("Odpracowane wyjścia prywatne: " + odWyjscia.ToString());

                // Example: WP zones of 5h and OWP zones of 2h leave 3h to convert.
                Time doZmiany = wyjscia - odWyjscia;
                log.WriteLine("Wyjścia prywatne do zmiany na strefę zmniejszającą czas pracy: " + doZmiany.ToString());

                //Filtry
                RowCondition filtr = new FieldCondition.Equal("Pracownik", pracownik);
                filtr &= new FieldCondition.Contain("Data", ft);

                ArrayList dniPracy = new ArrayList(KalendModule.GetInstance(session).DniPracy.WgPracownik[filtr].CreateView());
                // sortowanie dni pracy od najpóźniejszej daty
                var comparer = new DzienPracyComparer();
                dniPracy.Sort(comparer);
                // Sort is ascending by Data, so Reverse is what puts the latest day first; the
                // balance is used up on the last days of the period and earlier days keep their WP
                // zones.
                dniPracy.Reverse();

                foreach (DzienPracy dzienPracy in dniPracy)
                {
                    // The loop stops once no positive balance is left, a negative one (more OWP
                    // than WP) included.
                    if (!CzyJestCzasDoZmiany(doZmiany))
                    {
                        break; // nie ma czasu do zmiany wychodzę z pętli
                    }

                    Time wyjsciaOdbyte = SumujStrefyDniaPracy(dzienPracy, StrefaWyjsciePrywatneKod);
                    Time wyjsciaOdpracowane = SumujStrefyDniaPracy(dzienPracy, StrefaOdpracowanieWyjsciePrywatneKod);

                    // A day with WP 2h and OWP 0 is processed, while WP 2h with OWP 2h is skipped.
                    // On a processed day the whole remaining balance is passed in, not just that
                    // day's WP minus OWP.
                    if (wyjsciaOdbyte != wyjsciaOdpracowane && wyjsciaOdbyte > Time.Zero)
                    {
                        Time wyliczony = Time.Zero;

                        // zmienia strefy
                        ZmienWyjsciaPrywatne(dzienPracy, defOwpZwp, doZmiany, log, ref wyliczony);
                        // przelicza ile czasu pozostało do zmiany
                        PrzeliczWyjciaPrywatneDoZmiany(ref doZmiany, wyliczony);

                        if (dzienPracy != null)
                        {
                            //Odświeża dzień pracy
                            dzienPracy.OnChanged(true);

                            // commituje zmiany
                            _transaction.Commit();
                        }
                    }
                }
            }
            else
            {
                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko);
                log.WriteLine("Nie posiada wyjść prywatnych do zmiany.");
            }
        }

        /// <summary>
        /// Walks the day's zones and converts WP zones while czas, the remaining balance, is
        /// positive, adding each converted amount to zamieniony. A zone that fits entirely switches
        /// to defOwp; a longer zone keeps its head as WP and its tail becomes a new defOwp zone.
        /// </summary>
        private void ZmienWyjsciaPrywatne(DzienPracy dzienPracy, DefinicjaStrefy defOwp, Time czas, Log log,
            ref Time zamieniony)
        {
            if (dzienPracy == null)
                throw new ArgumentNullException(nameof(dzienPracy));
            StrefaPracyComparer comparer = new StrefaPracyComparer();
            var strefy = new ArrayList(dzienPracy.Strefy);
            strefy.Sort(comparer);
            // Sort is ascending by OdGodziny, so Reverse puts the latest zone first and converted
            // time is taken from the end of the day.
            strefy.Reverse();

            foreach (StrefaPracy strefaPracy in strefy)
            {
                // czas is lowered by what each zone swaps, so a later WP zone on the same day is
                // tested against what is left, and none once it is used up.
                if (strefaPracy.Definicja.Kod == StrefaWyjsciePrywatneKod && CzyJestCzasDoZmiany(czas))
                {
                    // Example: with 3h left and a 2h WP zone, the whole zone becomes defOwp, 2h is
                    // added to zamieniony and 1h stays for earlier zones.
                    if (czas >= strefaPracy.Czas)
                    {
                        zamieniony += ZmienDefinicje(strefaPracy, defOwp, log); // strefa cała idzie do przeniesienia
                        czas -= strefaPracy.Czas;
                    }
                    else
                    {
                        // Example: a WP zone from 10:00 lasting 3h with 1h left gives doZmiany 2h,
                        // so the zone stays WP from 10:00 for 2h and a new defOwp zone is added
                        // from 12:00 for 1h.
                        var doZmiany = strefaPracy.Czas - czas;

                        // strefa dzielona, do przeniesienia część strefy i między dzielonymi strefami stawiana jest
                        // strefa do przeniesienia, strefa przeniesiona poprzez skasowanie to pierwsza od góry
                        // w dniu pracy (jest dodana chronologicznie), strefa dodana pozostaje.
                        ZmienDefinicje(strefaPracy, strefaPracy.Definicja, log, doZmiany);
                        
                        // Czas od godziny, dodanie godzin jeżeli pierwsza strefa została przesunięta
                        var odGodziny = strefaPracy.Features.GetTime(CechaOdGodziny) + doZmiany;
                        //zamieniona część strefy
                        zamieniony += DodajStrefe(dzienPracy, defOwp, odGodziny, czas, log);
                        czas = Time.Zero;
                    }
                } 
            }
        }

        /// <summary>
        /// Creates a zone row on the day and adds it to StrefyPracy before its fields are set. It
        /// then sets the changed and WeekSignOff features and commits; the returned value is czas,
        /// which the caller counts as converted.
        /// </summary>
        private Time DodajStrefe(DzienPracy dzienPracy, DefinicjaStrefy defStrefy, Time odGodziny, Time czas, Log log)
        {
            var kalendMod = KalendModule.GetInstance(dzienPracy.Session);
            var strefa = new StrefaPracy(dzienPracy);
            kalendMod.StrefyPracy.AddRow(strefa);
            log.WriteLine($" - Dzien: {dzienPracy.Data} - {dzienPracy.Data.DayOfWeek}, dodaje strefe {defStrefy.Kod}: Od godziny {odGodziny} czas {czas}");

            strefa.Definicja = defStrefy;
            strefa.Praca.Czas = czas;
            strefa.Features[CechaOdGodziny] = odGodziny;
            strefa.Features[CechaZamiana] = true;
            strefa.Features[CechaWso] = true;
            _transaction.Commit();

            return czas;
        }

        /// <summary>
        /// Switches a whole zone to the given definition, writes back its own OdGodziny and
        /// Praca.Czas, flags it as changed and commits. It returns Praca.Czas, which the caller
        /// adds to the converted total.
        /// </summary>
        private Time ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log)
        {
            var start = strefaPracy.Features.GetTime(CechaOdGodziny);
            var doZmiany = strefaPracy.Praca.Czas;
            log.WriteLine($" - Dzien {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek} zamienona strefa pracy {strefaPracy.Definicja.Kod} na {definicjaStrefyPracy.Kod}. Od godziny {start} czas {doZmiany}");

            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Features[CechaOdGodziny] = start;
            strefaPracy.Praca.Czas = doZmiany;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
            return doZmiany;
        }

        /// <summary>
        /// Shortens a zone to czas while keeping its start and the given definition, then flags it
        /// and commits. It returns nothing, because the part that is kept is not counted as
        /// converted.
        /// </summary>
        private void ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log, Time czas)
        {
            var start = strefaPracy.Features.GetTime(CechaOdGodziny);

            log.WriteLine($" - Dzien {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek} dzielę strefę, zamienona strefa pracy {strefaPracy.Definicja.Kod} było: Od godziny {start} czas {strefaPracy.Praca.Czas} będzie: Od godziny {start} czas {czas}");

            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Features[CechaOdGodziny] = start;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }

        #region utilities

        private static void PrzeliczWyjciaPrywatneDoZmiany(ref Time doZmianyCzas, Time wyliczonyCzas)
        {
            doZmianyCzas = doZmianyCzas - wyliczonyCzas;
        }
        /// <summary>
        /// True for a positive balance only.
        /// </summary>
        private static bool CzyJestCzasDoZmiany(Time czas)
        {
            return czas > Time.Zero; 
        }

        /// <summary>
        /// Sums Czas of the day's zones whose definition code equals kodStrefy; a day with no such
        /// zones gives Time.Zero.
        /// </summary>
        private static Time SumujStrefyDniaPracy(DzienPracy dzienPracy, string kodStrefy)
        {
            Time czas = Time.Zero;

            foreach (StrefaPracy strefaPracy in dzienPracy.Strefy)
            {
                if (strefaPracy.Definicja.Kod == kodStrefy)
                {
                    czas += strefaPracy.Czas;
                }
            }

            return czas;
        }

        /// <summary>
        /// Adds Czas of every zone in the collection without checking codes, so callers must pass
        /// zones already filtered by definition; an empty collection gives Time.Zero.
        /// </summary>
        private static Time SumujGodzinyZeStrefyPracy(IEnumerable sTStrefy)
        {
            Time czas = Time.Zero;
            foreach (StrefaPracy sp in sTStrefy)
            {
                czas += sp.Czas;
            }

            return czas;
        }
        #endregion
    }
}
