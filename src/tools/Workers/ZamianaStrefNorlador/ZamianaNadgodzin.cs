/*
 * Converts an employee's unused time-off overtime into paid overtime for a period by rewriting
 * that employee's work-day zones. ZamianaNadgodzinWorker totals the NDOCzas and NDODni features of
 * earned and of taken overtime and subtracts taken from earned. It then runs two passes over the
 * employee's work days in the range, first by days and then by hours, and both passes draw down
 * the same remainders by ref. Each pass either moves an NDO zone to the NP_ definition whole, or
 * splits the zone so that only the converted share becomes NP_. The transaction handed to the
 * worker is kept in a field and committed after every zone change.
 */
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace dorbenor.tools.Workers.ZamianaStrefNorlador {

    public class ZamianaNadgodzin {
        /// <summary>
        /// Feature set to true on every zone this class adds or edits.
        /// </summary>
        private const string CechaZamiana = "NadgodzinyZmienione";
        private const string CechaNdoCzas = "NDOCzas";
        private const string CechaNdoDni = "NDODni";
        /// <summary>
        /// Zones with code NDO are the ones that get converted; the code NP_ is used to look up the
        /// paid definition they are moved to.
        /// </summary>
        private const string StrefaNadgodzinyDoOdbioruKod = "NDO";
        private const string StrefaNadgodzinyDoWyplatyKod = "NP_";
        /// <summary>
        /// Set at the start of ZamianaNadgodzinWorker and committed by each helper that changes a
        /// zone, so the helpers rely on the worker having run first.
        /// </summary>
        private ITransaction _transaction;


        public void ZamianaNadgodzinWorker(Pracownik pracownik, FromTo ft, SubTable nadgodziny, SubTable odebraneNadgodziny, Session session, ITransaction trans, Log log) {

            _transaction = trans;

            var kalendModuleDef = KalendModule.GetInstance(session);


            // GetFirst takes the first definition with code NP_, and every converted or split-off
            // paid share gets that definition.
            DefinicjaStrefy defNp = kalendModuleDef.DefinicjeStref.WgKodu[StrefaNadgodzinyDoWyplatyKod].CreateView().GetFirst();

            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine($"Zmianana nadgodzin");
            log.WriteLine("---------------------------------------------------------------------------");
            // When the earned list is empty nothing is changed, even if taken overtime exists.
            if (nadgodziny.Count > 0) {
                Time sumaCzasuDoOdbioru = SumujGodzinyDoOdbioruZeStrefyPracy(nadgodziny);
                Time sumaCzasuOdebrane = SumujGodzinyDoOdbioruZeStrefyPracy(odebraneNadgodziny);
                int sumaDniDoOdbioru = SumujDniDoOdbioruZeStrefyPracy(nadgodziny);
                int sumaDniOdebrane = SumujDniDoOdbioruZeStrefyPracy(odebraneNadgodziny);

                log.WriteLine($"Pracownik: {pracownik.Kod} : {pracownik.ImięNazwisko}, Okres: {ft}");
                log.WriteLine($"Nadgodziny do odebrania: {sumaCzasuDoOdbioru}");
                log.WriteLine($"Nadgodziny odebrane: {sumaCzasuOdebrane}");

                log.WriteLine($"Dni do odebrania: {sumaDniDoOdbioru}");
                log.WriteLine($"Dni odebrane: {sumaDniOdebrane}");

                // Example: 10h earned and 4h taken leaves 6h to convert. The remainders go
                // negative when more was taken than earned; the hour pass then converts nothing.
                Time doZmianyCzas = sumaCzasuDoOdbioru - sumaCzasuOdebrane;
                int doZmianyDni = sumaDniDoOdbioru - sumaDniOdebrane;

                log.WriteLine($"Nadgodziny do zmiany na płatne: {doZmianyCzas}");
                log.WriteLine($"Dni do zmiany na płatne: {doZmianyDni}");

                RowCondition wg = new FieldCondition.Equal("Pracownik", pracownik);
                wg &= new FieldCondition.Contain("Data", ft);

                // Days are wrapped in DzienPracyEx and sorted by its DayOfWeek descending, then by
                // Dzien descending; this order decides which days give up their days first.
                List<DzienPracyEx> dniList = KalendModule.GetInstance(session).DniPracy.WgPracownik[wg].CreateView().ToList()
                                                          .Select(d => new DzienPracyEx(d)).ToList()
                                                          .OrderByDescending(x => x.DayOfWeek)
                                                          .ThenByDescending(y => y.Dzien).ToList();

                // The day pass subtracts only days and passes Time.Zero for time, so czas reaches
                // the hour pass unchanged.
                ZamienNadgodzinyDni(session, defNp, ref doZmianyCzas, ref doZmianyDni, dniList, log);
                _transaction.Commit();

                RowCondition wgg = new FieldCondition.Equal("Pracownik", pracownik);
                wgg &= new FieldCondition.Contain("Data", ft);

                // The days are read again after the commit, so the hour pass sees the zones the
                // day pass split or redefined; the DzienPracyComparer order is reversed before
                // walking.
                ArrayList dniDoZmiany = new ArrayList(KalendModule.GetInstance(session).DniPracy.WgPracownik[wgg].CreateView());
                DzienPracyComparer dpc = new DzienPracyComparer();
                dniDoZmiany.Sort(dpc);
                dniDoZmiany.Reverse();
                ZamienNadgodzinyGodziny(session, defNp, ref doZmianyCzas, ref doZmianyDni, dniDoZmiany, log);
                _transaction.Commit();
            } else {
                log.WriteLine($"Pracownik: {pracownik.Kod} : {pracownik.ImięNazwisko}");
                log.WriteLine($"Nie posiada nadgodzin do zmiany na płatne.");
            }
        }

        private void ZamienNadgodzinyDni(Session session, DefinicjaStrefy defNp, ref Time czas, ref int dni, List<DzienPracyEx> list, Log log) {
            foreach (DzienPracyEx item in list) {
                // The loop stops only when the day remainder is exactly zero, not when it is
                // negative.
                if (!CzySaDniDoZmiany(dni)) break;

                // Each NDO zone contributes at most 1 to this per-day count.
                int sumaDni = SumujDniDoOdbioruZDniaPracy(item.DzienPracy);

                if (CzyWystapilyNadgodziny(sumaDni, Time.Zero)) {
                    // All or nothing per day: remainder 1 with a day summing 2 gives 0, so that
                    // day is skipped and later days are tried.
                    int wyliczoneDni = WyliczDniDoZmiany(dni, sumaDni);

                    ZmienNadgodzinyDni(item.DzienPracy, defNp, sumaDni, wyliczoneDni, session, log);
                    PrzeliczNadgodzinyDoZmiany(ref dni, ref czas, wyliczoneDni, Time.Zero);
                    if (item.DzienPracy != null) {
                        item.DzienPracy.OnChanged(true);
                        _transaction.Commit();
                    }
                }
            }
        }

        private void ZamienNadgodzinyGodziny(Session session, DefinicjaStrefy defNp, ref Time czas, ref int dni, ArrayList list, Log log) {
            foreach (DzienPracy item in list) {
                // Stops on a zero or negative time remainder.
                if (!CzyJestCzasDoZmiany(czas)) break;

                Time sumaCzas = SumujGodzinyDoOdbioruZDniaPracy(item);

                if (CzyWystapilyNadgodziny(0, sumaCzas)) {
                    // Takes the smaller value: 3h remaining with 5h on the day converts 3h.
                    Time doZmianyCzas = WyliczGodzinyDoZmiany(czas, sumaCzas);

                    ZmienNadgodziny(item, defNp, sumaCzas, doZmianyCzas, session, log);
                    PrzeliczNadgodzinyDoZmiany(ref dni, ref czas, 0, doZmianyCzas);
                    if (item != null) {
                        item.OnChanged(true);
                        _transaction.Commit();
                    }
                }
            }

        }

        private void ZmienNadgodzinyDni(DzienPracy dzienPracy, DefinicjaStrefy definicjaStrefyPracy, int sumaDni, int wyliczoneDni, Session session, Log log) {
            if (wyliczoneDni == 0)
                return;

            // Zones are walked in the reversed StrefaPracyComparer order.
            StrefaPracyComparer spc = new StrefaPracyComparer();
            ArrayList sortedStrefy = new ArrayList(dzienPracy.Strefy);
            sortedStrefy.Sort(spc);
            sortedStrefy.Reverse();

            // Whole-day case: the day holds no NDO time and all of its days are being converted,
            // so each eligible NDO zone is switched to NP_ with its hours unchanged.
            if (SumujGodzinyDoOdbioruZDniaPracy(dzienPracy) == Time.Zero && sumaDni == wyliczoneDni) {
                foreach (StrefaPracy item in sortedStrefy) {
                    if (item.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod && !item.Features.GetBool("DoPrzeniesienia"))
                        ZmienDefinicje(item, definicjaStrefyPracy, log);
                }
            } else {
                foreach (StrefaPracy item in sortedStrefy) {
                    if (item.Definicja.Kod != StrefaNadgodzinyDoOdbioruKod) continue;
                    if (item.Features.GetBool("DoPrzeniesienia")) continue;

                    Time ndoCzas = item.Features.GetTime(CechaNdoCzas);
                    int ndoDni = item.Features.GetInt(CechaNdoDni);

                    // A zone with no NDO time is converted whole. A zone that has NDO time but no
                    // days is left here for the hour pass.
                    if (Time.IsEmptyOrZero(ndoCzas)) {
                        ZmienDefinicje(item, definicjaStrefyPracy, log);
                    } else if (ndoDni > 0) {

                        // This lookup uses the NDO code, so the split-off tail keeps the time-off
                        // zone type.
                        DefinicjaStrefy defNdo = KalendModule.GetInstance(session).DefinicjeStref.WgKodu[StrefaNadgodzinyDoOdbioruKod].CreateView().GetFirst();

                        // Split example: a zone from 08:00 for 10h with NDOCzas 2h and NDODni 1
                        // becomes NP_ from 08:00 for 8h, with NDOCzas zero and NDODni still 1. A
                        // new NDO zone is added from 16:00 for 2h with NDOCzas 2h.
                        Time odGodziny = item.OdGodziny;
                        Time czas = item.Czas;
                        ZmienDefinicje(item, definicjaStrefyPracy, log);
                        ZmienOdGodziny(item, odGodziny);
                        ZmienCzas(item, czas - ndoCzas, Time.Zero, ndoDni);
                        DodajStrefe(dzienPracy, defNdo, odGodziny + czas - ndoCzas, ndoCzas, ndoCzas, 0, session, log);
                    }
                }

            }
        }

        private void ZmienNadgodziny(DzienPracy dzienPracy, DefinicjaStrefy definicjaStrefyPracy, Time sumaCzas, Time wyliczonyCzas, Session session, Log log) {
            if (wyliczonyCzas == Time.Zero)
                return;

            StrefaPracyComparer spc = new StrefaPracyComparer();
            ArrayList sortedStrefy = new ArrayList(dzienPracy.Strefy);
            sortedStrefy.Sort(spc);
            sortedStrefy.Reverse();

            int sumaDni = SumujDniDoOdbioruZDniaPracy(dzienPracy);

            // Whole-day case: all NDO time on the day is being converted and the day carries no
            // days, so every eligible NDO zone switches definition with its hours intact.
            if (sumaCzas == wyliczonyCzas && sumaDni == 0) {
                foreach (StrefaPracy item in sortedStrefy) {
                    if (item.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod && !item.Features.GetBool("DoPrzeniesienia"))
                        ZmienDefinicje(item, definicjaStrefyPracy, log);
                }
            } else {
                foreach (StrefaPracy item in sortedStrefy) {
                    if (item.Definicja.Kod != StrefaNadgodzinyDoOdbioruKod) continue;
                    if (item.Features.GetBool("DoPrzeniesienia")) continue;

                    Time ndoCzas = item.Features.GetTime(CechaNdoCzas);
                    int ndoDni = item.Features.GetInt(CechaNdoDni);

                    // For a zone with time but no days, a zone fully covered by the remainder
                    // switches definition; otherwise it shrinks and a paid zone of the converted
                    // length is added.
                    if (ndoDni == 0) {
                        if (wyliczonyCzas >= ndoCzas && wyliczonyCzas > Time.Zero) {
                            ZmienDefinicje(item, definicjaStrefyPracy, log);
                        } else if (wyliczonyCzas < ndoCzas && wyliczonyCzas > Time.Zero) {
                            // Example: 1h left and NDOCzas 3h sets both the zone's length and its
                            // NDOCzas to 2h, then adds a 1h NP_ zone starting at the zone's
                            // DoGodziny as read after the shrink.
                            ZmienCzas(item, ndoCzas - wyliczonyCzas, ndoCzas - wyliczonyCzas);
                            DodajStrefe(dzienPracy, definicjaStrefyPracy, item.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, log);
                        }
                        // The zone's full NDO time is subtracted, so the local remainder can go
                        // negative and later zones fail the positive checks.
                        wyliczonyCzas -= ndoCzas;
                    } else if (ndoCzas > Time.Zero && wyliczonyCzas > Time.Zero) {
                        // Example: a zone from 08:00 for 10h with NDOCzas 2h and NDODni 1, with 1h
                        // left, becomes 9h with NDOCzas 1h and NDODni 1, and a 1h NP_ zone starts
                        // at 17:00.
                        Time odGodziny = item.OdGodziny;
                        Time czas = item.Czas;
                        Time doZmiany = WyliczGodzinyDoZmiany(wyliczonyCzas, ndoCzas);
                        // The zone keeps its own definition here. Only the time part split off
                        // below, up to what remains to convert, becomes paid.
                        ZmienDefinicje(item, item.Definicja, log);
                        ZmienOdGodziny(item, odGodziny);
                        ZmienCzas(item, czas - doZmiany, ndoCzas - doZmiany, ndoDni);
                        DodajStrefe(dzienPracy, definicjaStrefyPracy, odGodziny + czas - doZmiany, doZmiany, doZmiany, 0, session, log);
                        wyliczonyCzas -= doZmiany;
                    }
                }

            }
        }

        /// <summary>
        /// True for a positive remainder only, so a negative one (more taken than earned) converts
        /// nothing.
        /// </summary>
        private bool CzyJestCzasDoZmiany(Time czas) {
            return czas > Time.Zero;
        }

        /// <summary>
        /// Any non-zero value, including a negative one, keeps the day pass running.
        /// </summary>
        private bool CzySaDniDoZmiany(int dni) {
            return dni != 0;
        }

        /// <summary>
        /// True when either the day count or the time is non-zero.
        /// </summary>
        private bool CzyWystapilyNadgodziny(int dni, Time czas) {
            return dni != 0 || czas != Time.Zero;
        }

        /// <summary>
        /// Subtracts what one day converted from the shared remainders; each pass passes zero for
        /// the unit it does not convert.
        /// </summary>
        private static void PrzeliczNadgodzinyDoZmiany(ref int doZmianyDni, ref Time doZmianyCzas, int wyliczoneDni, Time wyliczonyCzas) {
            doZmianyDni -= wyliczoneDni;
            doZmianyCzas -= wyliczonyCzas;
        }

        /// <summary>
        /// The row is added to StrefyPracy before its fields are set, flagged with CechaZamiana and
        /// committed at once. Every caller passes the zone length as its NDOCzas and 0 days.
        /// </summary>
        private void DodajStrefe(DzienPracy dzienPracy, DefinicjaStrefy defStrefy, Time odGodziny, Time czas, Time ndoCzas, int ndoDni, Session session, Log log) {
            KalendModule kalendModule = KalendModule.GetInstance(session);
            StrefaPracy strefaPracy = new StrefaPracy(dzienPracy);
            kalendModule.StrefyPracy.AddRow(strefaPracy);
            log.WriteLine($" - Dzien: {dzienPracy.Data} - {dzienPracy.Data.DayOfWeek}, dodaje strefe {defStrefy.Kod}: Od godziny {odGodziny} czas {czas}");
            strefaPracy.Definicja = defStrefy;
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaNdoCzas] = ndoCzas;
            strefaPracy.Features[CechaNdoDni] = ndoDni;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }

        private void ZmienOdGodziny(StrefaPracy strefaPracy, Time odGodziny) {
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }

        private void ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, Log log) {
            // Start and length are read before the definition changes and written back after it,
            // so the zone keeps the same hours through the swap.
            Time odGodziny = strefaPracy.Praca.OdGodziny;
            Time czas = strefaPracy.Praca.Czas;
            log.WriteLine($" - Dzien: {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek}, zamieniam strefe {strefaPracy.Definicja.Kod} na strefe {definicjaStrefyPracy.Kod}: Od godziny {odGodziny} czas {czas}");
            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }

        /// <summary>
        /// Only non-DoPrzeniesienia NDO zones count, and an NDODni above 1 counts as 1; values of 1
        /// or below are added as they are.
        /// </summary>
        private int SumujDniDoOdbioruZDniaPracy(DzienPracy dzienPracy) {
            int sumaDni = 0;
            foreach (StrefaPracy item in dzienPracy.Strefy) {
                if (item.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod && !item.Features.GetBool("DoPrzeniesienia"))
                    sumaDni += item.Features.GetInt(CechaNdoDni) > 1 ? 1 : item.Features.GetInt(CechaNdoDni);
            }
            return sumaDni;
        }

        /// <summary>
        /// Unlike the per-day sum, zones here are filtered only by DoPrzeniesienia and not by
        /// definition code; the same cap of 1 per zone applies.
        /// </summary>
        private int SumujDniDoOdbioruZeStrefyPracy(SubTable sTStrefy) {
            int sumaDni = 0;
            foreach (StrefaPracy item in sTStrefy) {
                if (!item.Features.GetBool("DoPrzeniesienia"))
                    sumaDni += item.Features.GetInt(CechaNdoDni) > 1 ? 1 : item.Features.GetInt(CechaNdoDni);
            }
            return sumaDni;
        }

        private Time SumujGodzinyDoOdbioruZDniaPracy(DzienPracy dzienPracy) {
            Time sumaGodzinyDoOdbioru = Time.Zero;
            foreach (StrefaPracy item in dzienPracy.Strefy) {
                if (item.Definicja.Kod == StrefaNadgodzinyDoOdbioruKod && !item.Features.GetBool("DoPrzeniesienia"))
                    sumaGodzinyDoOdbioru += item.Features.GetTime(CechaNdoCzas);
            }
            return sumaGodzinyDoOdbioru;
        }

        /// <summary>
        /// Filtered only by DoPrzeniesienia, not by code; NDOCzas values are added uncapped.
        /// </summary>
        private Time SumujGodzinyDoOdbioruZeStrefyPracy(SubTable sTStrefy) {
            Time sumaGodzinyDoOdbioru = Time.Zero;
            foreach (StrefaPracy item in sTStrefy) {
                if (!item.Features.GetBool("DoPrzeniesienia"))
                    sumaGodzinyDoOdbioru += item.Features.GetTime(CechaNdoCzas);
            }
            return sumaGodzinyDoOdbioru;
        }

        private int WyliczDniDoZmiany(int doZmianyDni, int sumaDniDniaPracy) {
            int wyliczonyDni = 0;
            // Returns the day's count only when the remainder is at least that large, otherwise 0.
            if (doZmianyDni >= sumaDniDniaPracy) {
                wyliczonyDni = sumaDniDniaPracy;
            }
            return wyliczonyDni;
        }

        private Time WyliczGodzinyDoZmiany(Time doZmianyCzas, Time sumaCzasuDniaPracy) {
            // The smaller of the remainder and the day's NDO time.
            return doZmianyCzas >= sumaCzasuDniaPracy ? sumaCzasuDniaPracy : doZmianyCzas;
        }

        /// <summary>
        /// ndoDni defaults to 0, so a call that omits it clears the zone's NDODni.
        /// </summary>
        private void ZmienCzas(StrefaPracy strefaPracy, Time czas, Time ndoCzas, int ndoDni = 0) {
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features[CechaNdoCzas] = ndoCzas;
            strefaPracy.Features[CechaNdoDni] = ndoDni;
            strefaPracy.Features[CechaZamiana] = true;
            _transaction.Commit();
        }


        }
}
