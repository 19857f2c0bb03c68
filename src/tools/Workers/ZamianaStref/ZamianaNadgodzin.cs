/*
 * Moves an employee's outstanding NDO balance in a date range onto zones with the NP definition,
 * as days first and then as hours. The worker sums NDODni and NDOCzas over the recorded and the
 * taken subtables, and treats the difference as the amount to convert. It then walks the
 * employee's work days in a fixed order and converts NDO zones until that amount is used up. Zones
 * are either switched to NP whole or split into an NDO part and an NP part. Every mutating helper
 * commits through the transaction that the worker stores first, so the worker must run before any
 * other method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
namespace dorbenor.tools.Workers.ZamianaStref
{
    public class ZamianaNadgodzin
    {
        #region private Fields

        /// <summary>
        /// Feature set to true on every zone this class changes or adds; NDOCzas and NDODni hold
        /// each zone's time and day amounts.
        /// </summary>
        private const string CechaZamiana = "NadgodzinyZmienione";
        private const string CechaNdoCzas = "NDOCzas";
        private const string CechaNdoDni = "NDODni";
        /// <summary>
        /// Only zones with this code are counted per day and converted; NP is the code of the
        /// definition they are converted to.
        /// </summary>
        private const string StrefaNadgodzinyDoOdbioruKod = "NDO";
        private const string StrefaNadgodzinyDoWyplatyKod = "NP";
        private const string CechaWso = "WeekSignOff";
        /// <summary>
        /// Set at the start of each worker call and shared by every helper, each of which commits
        /// its own change right away.
        /// </summary>
        private ITransaction _transaction;

        #endregion

        public void ZamianaNadgodzinWorker(Pracownik pracownik,
            FromTo ft,
            SubTable nadgodziny,
            SubTable odebraneNadgodziny,
            Session session,
            ITransaction trans,
            Log log)
        {
            _transaction = trans;
            // The NP definition is looked up once per call and reused by every conversion below.
            var defStrefyNp = KalendModule.GetInstance(session)
                .DefinicjeStref.WgKodu[StrefaNadgodzinyDoWyplatyKod]
                .CreateView().GetFirst();
            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana nadgodzin");
            log.WriteLine("---------------------------------------------------------------------------");
            // If the recorded subtable is empty, nothing is converted, even if the taken subtable
            // has entries.
            if (nadgodziny.Count > 0)
            {
                var sumaCzasNadgodzin = SumujGodzinyDoOdbioruZeStrefyPracy(nadgodziny);
                var sumaCzasOdebraneNadgodziny = SumujGodzinyDoOdbioruZeStrefyPracy(odebraneNadgodziny);
                var sumaDni = SumujDniDoOdbioruZeStrefyPracy(nadgodziny);
                var sumaDniOdebrane = SumujDniDoOdbioruZeStrefyPracy(odebraneNadgodziny);

                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko
                    + ", Okres: " + ft);
                log.WriteLine("Nadgodziny do odebrania: " + sumaCzasNadgodzin);
                log.WriteLine("Nadgodziny odebrane: " + sumaCzasOdebraneNadgodziny);
                log.WriteLine("Dni do odebrania: " + sumaDni);
                log.WriteLine("Dni odebrane: " + sumaDniOdebrane);

                // Example: 10:00 recorded and 6:00 taken give 4:00 to convert, and 3 recorded days
                // with 1 taken give 2 days.
                var doZmianyCzas = sumaCzasNadgodzin - sumaCzasOdebraneNadgodziny;
                var doZmianyDni = sumaDni - sumaDniOdebrane;

                log.WriteLine("Nadgodziny do zmiany na płatne: " + doZmianyCzas);
                log.WriteLine("Dni do zmiany na płatne: " + doZmianyDni);

                #region Zmiana NDD na NP.

                RowCondition filtr = new FieldCondition.Equal("Pracownik", pracownik);
                filtr = filtr & new FieldCondition.Contain("Data", ft);
                // The order of this list decides which days give up their NDO zones first.
                List<DzienPracyEx> dniList = KalendModule.GetInstance(session).DniPracy.WgPracownik[filtr].CreateView().ToList<DzienPracy>()
                    .Select(d => new DzienPracyEx(d)).ToList();
                dniList = dniList.OrderByDescending(x => x.DayOfWeek).ThenByDescending(y => y.Dzien).ToList();

                // The days phase subtracts only days from the remaining amounts; it passes
                // Time.Zero for time, so the remaining hours stay unchanged for the next phase.
                ZamienNadgodzinyDni(session: session,
                    defNp: defStrefyNp,
                    czas: ref doZmianyCzas,
                    dni: ref doZmianyDni,
                    list: dniList,
                    log: log);
                _transaction.Commit();

                #endregion

                #region zmiana NDG na NP


                // The days are queried again after the commit, so zones split or added by the days
                // phase are seen by the hours phase.
                RowCondition filtr2 = new FieldCondition.Equal("Pracownik", pracownik);
                filtr2 = filtr2 & new FieldCondition.Contain("Data", ft);
                ArrayList dniDoZmiany =
                    new ArrayList(
                        KalendModule.GetInstance(session).DniPracy.WgPracownik[filtr2].CreateView());
                DzienPracyComparer dzienPracyComparer = new DzienPracyComparer();
                // The list is sorted with the comparer and then reversed, so days are taken in the
                // comparer's descending order.
                dniDoZmiany.Sort(dzienPracyComparer);
                dniDoZmiany.Reverse();

                ZamienNadgodzinyGodziny(session: session,
                    defNp: defStrefyNp,
                    czas: ref doZmianyCzas,
                    dni: ref doZmianyDni,
                    list: dniDoZmiany,
                    log: log);
                _transaction.Commit();

                #endregion
            }
            else
            {
                log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko);
                log.WriteLine("Nie posiada nadgodzin do zmiany na płatne.");
            }
        }

        /// <summary>
        /// Converts whole per-day NDODni amounts, reducing the remaining day count passed by
        /// reference, and stops as soon as that count reaches zero.
        /// </summary>
        private void ZamienNadgodzinyDni(Session session,
            DefinicjaStrefy defNp,
            ref Time czas,
            ref int dni,
            List<DzienPracyEx> list,
            Log log)
        {
            foreach (DzienPracyEx dzien in list)
            {
                if (!CzySaDniDoZmiany(dni))
                {
                    return;
                }

                // Only eligible NDO zones count: those with the NDO code and DoPrzeniesienia not
                // set.
                int wyliczoneDni = SumujDniDoOdbioruZDniaPracy(dzien.DzienPracy);
                if (CzyWystapilyNadgodziny(wyliczoneDni, Time.Zero))
                {
                    // The choice is all or nothing. With 2 days remaining, a day holding 1
                    // converts 1, but a day holding 3 converts 0, and the zero makes
                    // ZmienNadgodzinyDni return without changes.
                    int wyliczDoZmiany = WyliczDniDoZmiany(dni, wyliczoneDni);
                    ZmienNadgodzinyDni(dzienPracy: dzien.DzienPracy,
                        definicjaStrefyPracy: defNp,
                        sumaDni: wyliczoneDni,
                        wyliczoneDni: wyliczDoZmiany,
                        session: session,
                        log: log);
                    PrzeliczNadgodzinyDoZmiany(doZmianyDni: ref dni,
                        doZmianyCzas: ref czas,
                        wyliczoneDni: wyliczDoZmiany,
                        wyliczonyCzas: Time.Zero);
                    if (dzien.DzienPracy != null)
                    {
                        // Each changed day is flagged and committed before the next day is read.
                        dzien.DzienPracy.OnChanged(true);
                        _transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Converts NDO time day by day, reducing the remaining time passed by reference, and stops
        /// once it is zero. Unlike days, time can be taken partly from a day.
        /// </summary>
        private void ZamienNadgodzinyGodziny(Session session,
            DefinicjaStrefy defNp,
            ref Time czas,
            ref int dni,
            ArrayList list,
            Log log)
        {
            foreach (DzienPracy dzien in list)
            {
                if (!CzyJestCzasDoZmiany(czas))
                {
                    return;
                }

                Time wyliczonyCzas = SumujGodzinyDoOdbioruZDniaPracy(dzien);
                if (CzyWystapilyNadgodziny(dni: 0, czas: wyliczonyCzas))
                {
                    // Takes the smaller of the remaining time and the day's total. For example,
                    // 3:00 remaining against 5:00 on the day converts 3:00 and leaves 0:00.
                    Time czasWyliczDoZmiany = WyliczGodzinyDoZmiany(doZmianyCzas: czas,
                        sumaCzasuDniaPracy: wyliczonyCzas);

                    ZmienNadgodziny(dzienPracy: dzien,
                        definicjaStrefyPracy: defNp,
                        sumaCzas: wyliczonyCzas,
                        wyliczonyCzas: czasWyliczDoZmiany,
                        session: session,
                        log: log);

                    PrzeliczNadgodzinyDoZmiany(doZmianyDni: ref dni,
                        doZmianyCzas: ref czas,
                        wyliczoneDni: 0,
                        wyliczonyCzas: czasWyliczDoZmiany);

                    if (dzien != null)
                    {
                        dzien.OnChanged(true);
                        _transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the day conversion to one day's eligible NDO zones. The zones are handled in the
        /// reverse of StrefaPracyComparer order.
        /// </summary>
        private void ZmienNadgodzinyDni(DzienPracy dzienPracy,
            DefinicjaStrefy definicjaStrefyPracy,
            int sumaDni,
            int wyliczoneDni,
            Session session,
            Log log)
        {
            if (wyliczoneDni == 0)
            {
                return;
            }
            StrefaPracyComparer spComaparer = new StrefaPracyComparer();
            var strefy = new ArrayList(dzienPracy.Strefy);
            strefy.Sort(spComaparer);
            strefy.Reverse();
            // If the day has no NDO time and all its days convert, each eligible NDO zone simply
            // switches to NP.
            if (SumujGodzinyDoOdbioruZDniaPracy(dzienPracy) == Time.Zero
                && sumaDni == wyliczoneDni)
            {
                foreach (StrefaPracy strefa in strefy)
                {
                    if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                        && strefa.Features.GetBool("DoPrzeniesienia") == false)
                    {
                        ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: definicjaStrefyPracy, log: log);
                    }
                }
            }
            else
            {
                foreach (StrefaPracy strefa in strefy)
                {
                    if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                        && strefa.Features.GetBool("DoPrzeniesienia") == false)
                    {
                        Time ndoCzas = strefa.Features.GetTime(CechaNdoCzas);
                        int ndoDni = strefa.Features.GetInt(CechaNdoDni);
                        // A zone without NDO time switches whole. A zone holding both time and
                        // days is split so that its time stays NDO.
                        if (Time.IsEmptyOrZero(ndoCzas))
                        {
                            ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: definicjaStrefyPracy, log: log);
                        }
                        else if (ndoDni > 0)
                        {
                            // The NDO definition is needed for the new zone that keeps the time
                            // part.
                            var defStrefyNdo = KalendModule.GetInstance(session)
                                .DefinicjeStref.WgKodu[StrefaNadgodzinyDoOdbioruKod]
                                .CreateView().GetFirst();
                            // Start and length are read before the switch and written back after
                            // it, so they survive setting Definicja.
                            Time godzStart = strefa.OdGodziny;
                            Time godzTermin = strefa.Czas;

                            ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: definicjaStrefyPracy, log: log);

                            ZmienOdGodziny(strefaPracy: strefa, odGodziny: godzStart);
                            // Example: start 8:00, length 10:00, NDOCzas 2:00, NDODni 1 gives an
                            // NP zone from 8:00 lasting 8:00 that keeps 1 day and 0:00. A new NDO
                            // zone runs from 16:00 for 2:00 with NDOCzas 2:00.
                            ZmienCzas(strefaPracy: strefa, czas: godzTermin - ndoCzas, ndoCzas: Time.Zero,
                                ndoDni: ndoDni);
                            DodajStrefe(dzienPracy: dzienPracy, defStrefy: defStrefyNdo, odGodziny: godzStart + godzTermin - ndoCzas,
                                czas: ndoCzas, ndoCzas: ndoCzas, ndoDni: 0,
                                session: session, log: log);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a time conversion of wyliczonyCzas to one day. wyliczonyCzas acts as a running
        /// remainder across the day's reversed-sorted NDO zones.
        /// </summary>
        private void ZmienNadgodziny(DzienPracy dzienPracy,
            DefinicjaStrefy definicjaStrefyPracy,
            Time sumaCzas,
            Time wyliczonyCzas,
            Session session,
            Log log)
        {
            if (wyliczonyCzas == Time.Zero)
            {
                return;
            }

            StrefaPracyComparer spComaparer = new StrefaPracyComparer();
            var strefy = new ArrayList(dzienPracy.Strefy);
            strefy.Sort(spComaparer);
            strefy.Reverse();
            // The day total from ZamienNadgodzinyGodziny and this day count decide whether the
            // whole day can switch at once.
            int sumaDni = SumujDniDoOdbioruZDniaPracy(dzienPracy);

            //Jeśli przed spotaniem koneć roku pracownik nie zdążył wybrać rekompensaty czasu wolnego, to musimy sumę
            //traktować jako "do zapłaty" i odpowiednie godziny zmienić na tę odpowiedznią sumę.
            bool zmianaCalaSumaNaDoZaplaty = sumaCzas == wyliczonyCzas && sumaDni == 0;

            if (zmianaCalaSumaNaDoZaplaty)
            {
                foreach (StrefaPracy strefa in strefy)
                {
                    if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                        && strefa.Features.GetBool("DoPrzeniesienia") == false)
                    {
                        ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: definicjaStrefyPracy, log: log);
                    }
                }
            }
            else
            {
                foreach (StrefaPracy strefa in strefy)
                {
                    if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                        && strefa.Features.GetBool("DoPrzeniesienia") == false)
                    {
                        Time ndoCzas = strefa.Features.GetTime(CechaNdoCzas);
                        int ndoDni = strefa.Features.GetInt(CechaNdoDni);

                        // For zones without days, the remainder either swallows the zone whole or
                        // shortens it and adds an NP zone for the converted part.
                        if (ndoDni == 0)
                        {
                            if (wyliczonyCzas >= ndoCzas && wyliczonyCzas > Time.Zero)
                            {
                                ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: definicjaStrefyPracy, log: log);
                            }
                            else if (wyliczonyCzas < ndoCzas && wyliczonyCzas > Time.Zero)
                            {
                                // The zone's new length is set from NDOCzas, not from its previous
                                // length.
                                ZmienCzas(strefaPracy: strefa, czas: ndoCzas - wyliczonyCzas,
                                    ndoCzas: ndoCzas - wyliczonyCzas);
                                // DoGodziny is read after ZmienCzas, so the NP zone starts at the
                                // end of the shortened zone.
                                DodajStrefe(dzienPracy: dzienPracy, defStrefy: definicjaStrefyPracy,
                                    odGodziny: strefa.Praca.DoGodziny, czas: wyliczonyCzas,
                                    ndoCzas: wyliczonyCzas, ndoDni: 0,
                                    session: session, log: log);
                            }

                            // The full NDOCzas is subtracted, so the remainder can drop to zero or
                            // below. The positive checks then leave later zones untouched.
                            // Example: 3:00 against zones of 2:00 and 4:00 switches the first
                            // whole. It cuts the second to 3:00 and adds 1:00 of NP, and the
                            // remainder ends at -3:00.
                            wyliczonyCzas -= ndoCzas;
                        }
                        else if (ndoCzas > Time.Zero && wyliczonyCzas > Time.Zero)
                        {
                            Time odGodziny = strefa.OdGodziny;
                            Time czas = strefa.Czas;
                            // Example: start 8:00, length 10:00, NDOCzas 2:00, remainder 5:00
                            // gives doZmiany 2:00. The zone runs 8:00 for 8:00 with NDOCzas 0:00,
                            // and NP covers 16:00 for 2:00, leaving 3:00.
                            Time doZmiany = WyliczGodzinyDoZmiany(doZmianyCzas: wyliczonyCzas, sumaCzasuDniaPracy: ndoCzas);
                            // Passing the zone's own definition keeps it NDO, while still logging
                            // it and marking it changed.
                            ZmienDefinicje(strefaPracy: strefa, definicjaStrefyPracy: strefa.Definicja, log: log);
                            ZmienOdGodziny(strefaPracy: strefa, odGodziny: odGodziny);
                            // The day part stays on the original zone, and as much of its NDO time as
                            // remains to pay moves to a new zone placed right after.
                            ZmienCzas(strefaPracy: strefa, czas: czas - doZmiany, ndoCzas: ndoCzas - doZmiany, ndoDni: ndoDni);
                            DodajStrefe(dzienPracy: dzienPracy, defStrefy: definicjaStrefyPracy,
                                odGodziny: odGodziny + czas - doZmiany, czas: doZmiany, ndoCzas: doZmiany, ndoDni: 0,
                                session: session, log: log);
                            wyliczonyCzas -= doZmiany;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only exactly zero stops the time loop.
        /// </summary>
        private bool CzyJestCzasDoZmiany(Time czas)
        {
            return czas != Time.Zero;
        }

        private bool CzySaDniDoZmiany(int dni)
        {
            return dni != 0;
        }

        /// <summary>
        /// True when either amount is non-zero. Callers pass zero for the dimension they are not
        /// converting.
        /// </summary>
        private bool CzyWystapilyNadgodziny(int dni, Time czas)
        {
            return dni != 0 || czas != Time.Zero;
        }

        /// <summary>
        /// Subtracts the amounts just converted from the running totals the loops check.
        /// </summary>
        private static void PrzeliczNadgodzinyDoZmiany(ref int doZmianyDni, ref Time doZmianyCzas, int wyliczoneDni,
            Time wyliczonyCzas)
        {
            doZmianyDni = doZmianyDni - wyliczoneDni;
            doZmianyCzas = doZmianyCzas - wyliczonyCzas;
        }

        /// <summary>
        /// Dodaje strefę.
        /// </summary>
        private void DodajStrefe(DzienPracy dzienPracy, DefinicjaStrefy defStrefy, Time odGodziny, Time czas, Time ndoCzas,
            int ndoDni, Session session, Log log)
        {
            var kalendModule = KalendModule.GetInstance(session);
            // The row is added to the table before any of its fields are set.
            var strefaPracy = new StrefaPracy(dzienPracy);
            kalendModule.StrefyPracy.AddRow(strefaPracy);

            log.WriteLine($" - Dzien: {dzienPracy.Data} - {dzienPracy.Data.DayOfWeek}, dodaje strefe {defStrefy.Kod}: Od godziny {odGodziny} czas {czas}");

            strefaPracy.Definicja = defStrefy;
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaNdoCzas] = ndoCzas;
            strefaPracy.Features[CechaNdoDni] = ndoDni;
            strefaPracy.Features[CechaZamiana] = true;
            // Added zones are also marked with the WeekSignOff feature, which changed zones do not
            // get.
            strefaPracy.Features[CechaWso] = true;

            _transaction.Commit();
        }

        /// <summary>
        /// Used after a definition switch to restore the start time read beforehand.
        /// </summary>
        private void ZmienOdGodziny(StrefaPracy strefaPracy, Time odGodziny)
        {
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }

        private void ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log)
        {
            // Start and length are captured before Definicja is assigned and written back after
            // it.
            var godzStart = strefaPracy.Praca.OdGodziny;
            var godzTermin = strefaPracy.Praca.Czas;

            log.WriteLine($" - Dzien: {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek}, zamieniam strefe {strefaPracy.Definicja.Kod} na strefe {definicjaStrefyPracy.Kod}: Od godziny {godzStart} czas {godzTermin}");


            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Praca.OdGodziny = godzStart;
            strefaPracy.Praca.Czas = godzTermin;
            strefaPracy.Features[CechaZamiana] = true;

            _transaction.Commit();
        }

        /// <summary>
        /// Per-day sums filter by the NDO code, while the subtable sums below count every zone not
        /// marked DoPrzeniesienia.
        /// </summary>
        private int SumujDniDoOdbioruZDniaPracy(DzienPracy dzienPracy)
        {
            int sumaDni = 0;

            foreach (StrefaPracy strefa in dzienPracy.Strefy)
            {
                if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                    && strefa.Features.GetBool("DoPrzeniesienia") == false)
                {
                    sumaDni += strefa.Features.GetInt(CechaNdoDni);
                }
            }

            return sumaDni;
        }

        /// <summary>
        /// Unlike the per-day sum, the zone code is not checked here.
        /// </summary>
        private int SumujDniDoOdbioruZeStrefyPracy(SubTable sTStrefy)
        {
            int sumaDni = 0;

            foreach (StrefaPracy sp in sTStrefy)
            {
                if (sp.Features.GetBool("DoPrzeniesienia") == false)
                {
                    sumaDni += sp.Features.GetInt(CechaNdoDni);
                }
            }

            return sumaDni;
        }

        private Time SumujGodzinyDoOdbioruZDniaPracy(DzienPracy dzienPracy)
        {
            Time sumaCzasu = Time.Zero;

            foreach (StrefaPracy strefa in dzienPracy.Strefy)
            {
                if (strefa.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod
                    && strefa.Features.GetBool("DoPrzeniesienia") == false)
                {
                    sumaCzasu += strefa.Features.GetTime(CechaNdoCzas);
                }
            }

            return sumaCzasu;
        }

        private Time SumujGodzinyDoOdbioruZeStrefyPracy(SubTable sTStrefy)
        {
            Time sumaCzasu = Time.Zero;

            foreach (StrefaPracy sp in sTStrefy)
            {
                if (sp.Features.GetBool("DoPrzeniesienia") == false)
                {
                    sumaCzasu += sp.Features.GetTime(CechaNdoCzas);
                }
            }

            return sumaCzasu;
        }

        /// <summary>
        /// Returns the day's count only if it fits within the remaining count, otherwise 0. For
        /// example, (2, 1) gives 1 and (2, 3) gives 0.
        /// </summary>
        private int WyliczDniDoZmiany(int doZmianyDni, int sumaDniDniaPracy)
        {
            int wyliczoneDni = 0;
            if (doZmianyDni >= sumaDniDniaPracy)
            {
                wyliczoneDni = sumaDniDniaPracy;
            }
            return wyliczoneDni;
        }

        /// <summary>
        /// Returns the smaller of the two times. For example, (3:00, 5:00) gives 3:00 and (6:00,
        /// 5:00) gives 5:00.
        /// </summary>
        private Time WyliczGodzinyDoZmiany(Time doZmianyCzas, Time sumaCzasuDniaPracy)
        {
            if (doZmianyCzas >= sumaCzasuDniaPracy)
            {
                return sumaCzasuDniaPracy;
            }

            return doZmianyCzas;
        }

        /// <summary>
        /// NDODni defaults to 0, so callers that omit it clear the zone's day amount.
        /// </summary>
        private void ZmienCzas(StrefaPracy strefaPracy, Time czas, Time ndoCzas, int ndoDni = 0)
        {
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaNdoCzas] = ndoCzas;
            strefaPracy.Features[CechaNdoDni] = ndoDni;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }
    }
}
