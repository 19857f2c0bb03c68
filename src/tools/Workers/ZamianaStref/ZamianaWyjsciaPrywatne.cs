/*
 * Converts private-exit time that was not worked off in a settlement period into zones of a
 * separate definition. The entry method sums the period's WP zones and OWP zones and treats the
 * difference as the time still to convert. It then walks the employee's work days and passes each
 * day that still has WP time to ZmienWyjsciaPrywatne, which relabels whole WP zones or splits one.
 * Each edit of a zone is committed at once through the transaction stored in _transaction, so the
 * entry method must set it before any helper runs.
 */
using System;
using System.Collections;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;


namespace dorbenor.tools.Workers.ZamianaStref
{
    public class ZamianaWyjsciaPrywatne
    {
        /// <summary>
        /// Feature set to true on every zone this class relabels, shortens or adds.
        /// </summary>
        private const String CechaZamiana = "WyjciePrywatneZmienione";
        private const String StrefaWyjsciePrywatneKod = "WP";
        private const String StrefaOdpracowanieWyjsciePrywatneKod = "OWP";
        private const String StrefaOdpracowanieWyjscieZamiana = "ZWP";
        /// <summary>
        /// Feature holding a zone's start hour; a split zone keeps its start, and the added zone
        /// starts where the shortened one now ends.
        /// </summary>
        private const String CechaOdGodziny = "OdGodziny";
        private const String CechaWso = "WeekSignOff";

        /// <summary>
        /// Transaction handed in by the caller and kept here so that ZmienDefinicje and DodajStrefe
        /// can commit after each change.
        /// </summary>
        private ITransaction _transaction;

        public void ZamianaWyjscPrywatnychWorker(Pracownik pracownik, FromTo ft, SubTable wyjsciaprywatne, SubTable odpracowaneWyjsciaPrywatne, Session session, ITransaction transaction, Log log)
        {
            _transaction = transaction;

            // Target definition for converted time, looked up once by code ZWP and used for every
            // day.
            var defOwp = KalendModule.GetInstance(session).DefinicjeStref.WgKodu[StrefaOdpracowanieWyjscieZamiana].
                         CreateView().GetFirst();

            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana  wyjść prywatnych");
            log.WriteLine("---------------------------------------------------------------------------");


            if (wyjsciaprywatne.Count > 0)
            {
                Time czasWyjscPrywatnych = SumujGodzinyZeStrefyPracy(wyjsciaprywatne);
                Time czasOdpracowanychWyjscPrywatnych = SumujGodzinyZeStrefyPracy(odpracowaneWyjsciaPrywatne);


                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko + ", Okres: " + ft);
                log.WriteLine("Wyjścia prywatne: " + czasWyjscPrywatnych);
                log.WriteLine("Odpracowane wyjścia prywatne: " + czasOdpracowanychWyjscPrywatnych);

                // Time still to convert: 5h of WP and 2h of OWP give 3h. If the OWP sum is equal
                // or larger, the result is not above zero and the day loop stops on its first
                // pass.
                Time doZmianyCzas = czasWyjscPrywatnych - czasOdpracowanychWyjscPrywatnych;

                log.WriteLine("Wyjścia prywatne do zmiany na strefę zmniejszającą czas pracy: " + doZmianyCzas);

                RowCondition warunek = new FieldCondition.Equal("Pracownik", pracownik);
                warunek &= new FieldCondition.Contain("Data", ft);

                // Work days of this employee whose date lies inside the period.
                var dzienPracy =
                    new ArrayList(KalendModule.GetInstance(session).DniPracy.WgPracownik[warunek].CreateView());

                DzienPracyComparer comp = new DzienPracyComparer();
                // Days are visited in the reverse of the order DzienPracyComparer gives.
                dzienPracy.Sort(comp);
                dzienPracy.Reverse();

                foreach (DzienPracy dp in dzienPracy)
                {
                    if (!CzyJestCzasDoZmiany(doZmianyCzas))
                        break;


                    Time strefyWP = SumujStrefyDniaPracy(dp, StrefaWyjsciePrywatneKod);
                    Time strefyOWP = SumujStrefyDniaPracy(dp, StrefaOdpracowanieWyjsciePrywatneKod);

                    // A day is skipped when it has no WP time, or when its WP and OWP sums are
                    // equal.
                    if (strefyWP == strefyOWP || strefyWP <= Time.Zero)
                    {
                        continue;
                    }

                    // Collects what ZmienWyjsciaPrywatne converts on this day, so that amount can
                    // be taken off doZmianyCzas.
                    Time zamieniony = Time.Zero;

                    ZmienWyjsciaPrywatne(dp, defOwp, doZmianyCzas, log, ref zamieniony);
                    PrzeliczWyjciaPrywatneDoZmiany(ref doZmianyCzas, zamieniony);

                    if (dp != null)
                    {
                        // After its zones were edited, the day is signalled as changed and the
                        // work is committed.
                        dp.OnChanged(true);
                        _transaction.Commit();
                    }
                }
            }
            else
            {
                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko );
                log.WriteLine("Nie posiada wyjść prywatnych do zmiany." );

                return;
            }
        }

        /// <summary>
        /// Converts up to czas of one day's WP zones, visiting them in the reverse of
        /// StrefaPracyComparer order, and adds what it converts to zamieniony. A zone no longer
        /// than the remainder gets defOwp in full. The first longer zone is split: it stays WP and
        /// is shortened, and a defOwp zone for the remainder is added right after it. Example: with
        /// 3h left and zones of 2h from 10:00 and 3h from 12:00, the first becomes ZWP and leaves
        /// 1h. The second shrinks to 2h from 12:00, a 1h ZWP zone is added from 14:00, and
        /// zamieniony ends at 3h.
        /// </summary>
        private void ZmienWyjsciaPrywatne(DzienPracy dzienPracy, DefinicjaStrefy defOwp, Time czas, Log log, ref Time zamieniony)
        {
            if (dzienPracy == null)
                throw new ArgumentNullException("dzienPracy");

            StrefaPracyComparer srcomp = new StrefaPracyComparer();

            // The day's zones are copied into a list so they can be sorted.
            var sp = new ArrayList(dzienPracy.Strefy);
            sp.Sort(srcomp);
            sp.Reverse();

            foreach (StrefaPracy srWyjscPr in sp)
            {
                if (srWyjscPr.Definicja.Kod == StrefaWyjsciePrywatneKod && CzyJestCzasDoZmiany(czas))
                {
                    // czas is lowered by what each zone converts, so a later WP zone of the day is
                    // tested against what is left, and none once it is used up.
                    if (czas >= srWyjscPr.Czas)
                    {
                        zamieniony = zamieniony + ZmienDefinicje(srWyjscPr, defOwp, log);
                        czas = czas - srWyjscPr.Czas;
                    }
                    else if (czas < srWyjscPr.Czas)
                    {
                        // Part of the zone that stays WP; a 3h zone with 1h left keeps 2h.
                        Time czasSumaOdPrzeniesionej = srWyjscPr.Czas - czas;
                        // The zone's own definition is passed, so only its time is cut and it is
                        // flagged as changed.
                        ZmienDefinicje(srWyjscPr, srWyjscPr.Definicja, log, czasSumaOdPrzeniesionej);

                        // Start of the added zone is the old start plus the part that stays, so
                        // the two zones follow each other without overlap.
                        Time odGodziny = srWyjscPr.Features.GetTime(CechaOdGodziny) + czasSumaOdPrzeniesionej;

                        zamieniony = zamieniony + DodajStrefe(dzienPracy, defOwp, odGodziny, czas, log);
                        // Nothing remains once a zone has been split, so later WP zones of the day
                        // are left unchanged.
                        czas = Time.Zero;
                    }
                }
            }
        }
        /// <summary>
        /// Adds a new zone to the day with the given definition, start hour and time, and flags it
        /// with both CechaZamiana and CechaWso. It then commits and returns the time, which the
        /// caller counts as converted.
        /// </summary>
        private Time DodajStrefe(DzienPracy dzienPracy, DefinicjaStrefy defStrefy, Time odGodziny, Time czas, Log log)
        {
            KalendModule module = KalendModule.GetInstance(dzienPracy.Session);
            var nowaStrefa = new StrefaPracy(dzienPracy);
            // The row is added to the table before its fields are set.
            module.StrefyPracy.AddRow(nowaStrefa);

            log.WriteLine($" - Dzien: {dzienPracy.Data} - {dzienPracy.Data.DayOfWeek}, dodaje strefe {defStrefy.Kod}: Od godziny {odGodziny} czas {czas}");

            nowaStrefa.Definicja = defStrefy;
            nowaStrefa.Praca.Czas = czas;
            nowaStrefa.Features[CechaOdGodziny] = odGodziny;
            nowaStrefa.Features[CechaZamiana] = true;
            nowaStrefa.Features[CechaWso] = true;

            _transaction.Commit();
            return czas;
        }
        /// <summary>
        /// Gives a zone a new definition while keeping its start hour and time, flags it and
        /// commits. Returns the zone's full time as converted.
        /// </summary>
        private Time ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log)
        {
            var od = strefaPracy.Features.GetTime(CechaOdGodziny);
            var czas = strefaPracy.Praca.Czas;

            log.WriteLine($" - Dzien {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek} zamienona strefa pracy {strefaPracy.Definicja.Kod} na {definicjaStrefyPracy.Kod}. Od godziny {od} czas {czas}");
            
            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Features[CechaOdGodziny] = od;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaZamiana] = true;

            _transaction.Commit();
            return czas;
        }

        /// <summary>
        /// Sets the zone's definition, cuts its time to czas and keeps its start hour, then flags
        /// the zone and commits. The splitting caller ignores the returned time.
        /// </summary>
        private Time ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log, Time czas)
        {
            var od = strefaPracy.Features.GetTime(CechaOdGodziny);

            log.WriteLine($" - Dzien {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek} dzielę strefę, zamienona strefa pracy {strefaPracy.Definicja.Kod} było: Od godziny {od} czas {strefaPracy.Praca.Czas} będzie: Od godziny {od} czas {czas}");

            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Features[CechaOdGodziny] = od;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaZamiana] = true;

            _transaction.Commit();
            return czas;
        }

        /// <summary>
        /// Lowers the time still to convert by what one day converted; 3h minus 2h leaves 1h.
        /// </summary>
        private static void PrzeliczWyjciaPrywatneDoZmiany(ref Time doZmianyCzas, Time wyliczonyCzas)
        {
            doZmianyCzas = doZmianyCzas - wyliczonyCzas;
        }

        /// <summary>
        /// True only for a strictly positive time, so a zero or negative remainder stops the
        /// conversion.
        /// </summary>
        private static bool CzyJestCzasDoZmiany(Time czas)
        {
            return czas > Time.Zero;
        }

        /// <summary>
        /// Sums the time of one day's zones whose definition code matches; a day with none gives
        /// zero.
        /// </summary>
        private static Time SumujStrefyDniaPracy(DzienPracy dzienPracy, String kodStrefy)
        {
            Time czas = Time.Zero;
            foreach (StrefaPracy sr in dzienPracy.Strefy)
            {
                if (sr.Definicja.Kod == kodStrefy)
                    czas += sr.Czas;
            }
            return czas;
        }

        /// <summary>
        /// Sums the time of every zone in the table whatever its code; an empty table gives zero.
        /// </summary>
        private static Time SumujGodzinyZeStrefyPracy(SubTable sTStrefy)
        {
            Time czas = Time.Zero;
            foreach (StrefaPracy st in sTStrefy)
            {
                czas += st.Czas;
            }

            return czas;
        }


    }
}
