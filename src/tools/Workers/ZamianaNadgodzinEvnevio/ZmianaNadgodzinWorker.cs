/*
 * Turns an employee's overtime marked for time off into paid overtime, for the settlement period
 * that contains a chosen date. PrzeniesienieNadgodzin runs once for each selected employee. It
 * opens a session, sums the NDOCzas and NDODni features of the period's NDO zones and subtracts
 * those of its ONG zones, which gives the amount still to convert. It then walks the days from the
 * latest back. ZmienNadgodziny recodes or splits each day's NDO zones into NP zones through
 * ZmienDefinicje, ZmienCzas, ZmienOdGodziny and DodajStrefe, and each of these commits the shared
 * transaction. A second session then touches every day of the period and saves.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;


[assembly: Worker(typeof(dorbenor.tools.Workers.ZamianaNadgodzinEvnevio.ZmianaNadgodzinWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers.ZamianaNadgodzinEvnevio
{
    public class ZmianaNadgodzinWorker
    {
        /// <summary>
        /// Sprawdza, czy w strefie do zmiany występują dni, czas do zmiany
        /// </summary>
        /// <param name="dni">Dni do zmiany</param>
        /// <param name="czas">Czas do zmiany</param>
        /// <returns>True - zmiana występuje, False - zmiana nie występuje</returns>
        public bool CzySaDniCzasDoZmiany(int dni, Time czas)
        {
            // True when either counter is non-zero, so a negative remainder also counts. For
            // example 0 days and -1h gives true. The action's day loop stops only when both
            // counters are exactly zero.
            return dni != 0 || czas != Time.Zero;
        }

        /// <summary>
        /// Sprawdza czy w danej strefie wystąpiły nadgodziny
        /// </summary>
        /// <param name="dni">Dni do zmiany</param>
        /// <param name="czas">Czas do zmiany</param>
        /// <returns>True - wystąpiły nadgodziny, False - nie wystąpiły nadgodziny</returns>
        public bool CzyWystapilyNadgodziny(int dni, Time czas)
        {
            // Same test as CzySaDniCzasDoZmiany, but it is applied to one day's NDO sums to decide
            // whether the day is processed at all.
            return dni != 0 || czas != Time.Zero;
        }

        /// <summary>
        /// Dodaje strefę pracy w danym dniu pracy
        /// </summary>
        /// <param name="dzienPracy">Dzień pracy</param>
        /// <param name="defStrefy">Definicja strefy pracy</param>
        /// <param name="odGodziny">Czas rozpoczęcia strefy pracy</param>
        /// <param name="czas">Czas trwania strefy pracy</param>
        /// <param name="ndoCzas">Czas do odebrania</param>
        /// <param name="ndoDni">Dni do odebrania</param>
        /// <param name="session">Sesja działania modułu</param>
        /// <param name="trans">Transakcja</param>
        /// <param name="log">Log</param>
        public StrefaPracy DodajStrefe(DzienPracy dzienPracy, DefinicjaStrefy defStrefy, Time odGodziny, Time czas, Time ndoCzas, int ndoDni, Session session, ITransaction trans, Log log)
        {
            // The new zone is added to the StrefyPracy table before any field is set, then it is
            // filled in. It is flagged with NadgodzinyZmienione like every zone this worker edits.
            // The transaction is committed before the zone is returned.
            var kalendMod = KalendModule.GetInstance(session);
            StrefaPracy nowaStrefaPracy = new StrefaPracy(dzienPracy);
            kalendMod.StrefyPracy.AddRow(nowaStrefaPracy);
            log.WriteLine($" - Dzien: {dzienPracy.Data} - {dzienPracy.Data.DayOfWeek}, dodaje strefe {defStrefy.Kod}: Od godziny {odGodziny} czas {czas}");     

            nowaStrefaPracy.Definicja = defStrefy;
            nowaStrefaPracy.Praca.OdGodziny = odGodziny;
            nowaStrefaPracy.Praca.Czas = czas;
            nowaStrefaPracy.Features["NDOCzas"] = ndoCzas;
            nowaStrefaPracy.Features["NDODni"] = ndoDni;
            nowaStrefaPracy.Features["NadgodzinyZmienione"] = true;
            trans.Commit();
            return nowaStrefaPracy;
        }

        /// <summary>
        /// Przelicza wartości nadgodzin i dni do zmiany
        /// </summary>
        /// <param name="doZmianyDni">Dni do zmiany</param>
        /// <param name="doZmianyCzas">Czas do zmiany</param>
        /// <param name="wyliczoneDni">Wyliczone dni</param>
        /// <param name="wyliczonyCzas">Wyliczony czas</param>
        public void PrzeliczNadgodzinyDoZmiany(ref int doZmianyDni, ref Time doZmianyCzas, int wyliczoneDni, Time wyliczonyCzas)
        {
            // Both counters are passed by ref, so the caller's running remainder shrinks by what
            // one day consumed. For example 5h left minus 2h converted leaves 3h. The values may
            // go negative because nothing clamps them.
            doZmianyDni -= wyliczoneDni;
            doZmianyCzas -= wyliczonyCzas;
        }
                        
        /// <summary>
        /// W przypadku nadmiaru nadgodzin usuwa
        /// </summary>
        /// <param name="dzienPracy">Dzień pracy</param>
        /// <param name="dSnp">Definicja strefy płatnej</param>
        /// <param name="sumaDni">Suma dni do zmiany</param>
        /// <param name="sumaCzas">Suma czasu do zmiany</param>
        /// <param name="wyliczoneDni">Wyliczone dni do usunięcia</param>
        /// <param name="wyliczonyCzas">Wyliczony czas do usunięcia</param>
        public void ZmienNadgodziny(DzienPracy dzienPracy, DefinicjaStrefy dSnp, 
            int sumaDni, Time sumaCzas, int wyliczoneDni, Time wyliczonyCzas, 
            Session session, ITransaction trans, Log log)
        {
            // The snapshot is sorted by OdGodziny and then reversed, so the zone starting latest
            // is handled first. Zones that DodajStrefe adds during a loop are not in this list,
            // unless the list is rebuilt.
            IComparer comparer = new StrefaPracyComparer();
            ArrayList _strefaDniaArray = new ArrayList(dzienPracy.Strefy);
            _strefaDniaArray.Sort(comparer);
            _strefaDniaArray.Reverse();

            // The whole day's NDO time and days are being converted, so every NDO zone is only
            // recoded to the paid definition and keeps its hours.
            if (sumaCzas == wyliczonyCzas && sumaDni == wyliczoneDni)
            {
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {
                    if (strefa.Definicja.Kod == "NDO")
                    {
                        this.ZmienDefinicje(strefa, dSnp, trans, log);
                    }
                }
            }
            else if (sumaDni == 0)
            {
                // Time-only case (the day has no NDO days). Fully covered NDO zones are recoded.
                // The zone where the remainder runs out is shortened and a paid zone is appended
                // after it. Example: 3h to convert, zones with NDOCzas 2h then 4h. The first is
                // recoded and 1h remains. The second is set to 3h with NDOCzas 3h, and a 1h paid
                // zone is added.
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {
                    if (strefa.Definicja.Kod != "NDO")
                        continue;
                    Time strefaCzas = strefa.Features.GetTime("NDOCzas");

                    if (wyliczonyCzas >= strefaCzas && wyliczonyCzas > Time.Zero)
                    {
                        this.ZmienDefinicje(strefa, dSnp, trans, log);
                    }
                    else if (wyliczonyCzas < strefaCzas && wyliczonyCzas > Time.Zero)
                    {
                        // ZmienCzas must run before DodajStrefe so that DoGodziny is read after
                        // the shortening and the new zone starts where the shortened one now ends.
                        // NDODni is reset to 0 here by the default argument.
                        ZmienCzas(strefa, strefaCzas - wyliczonyCzas, strefaCzas - wyliczonyCzas, trans);
                        this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, trans, log);
                    }
                    // The remainder drops even for zones that were not changed. Once it reaches
                    // zero or below, the "> Time.Zero" guards leave every later zone untouched.
                    wyliczonyCzas -= strefaCzas;
                }
            }
            else if (wyliczoneDni == 0)
            {
                // Only time is converted here, because WyliczDniDoZmiany returned 0. Zones are
                // selected by a positive NDOCzas rather than by the NDO code, and their NDODni
                // values are carried through each ZmienCzas call.
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {                    
                    Time strefaCzas = strefa.Features.GetTime("NDOCzas");
                    if (strefaCzas <= Time.Zero) continue;

                    if ((wyliczonyCzas >= strefaCzas) && (wyliczonyCzas > Time.Zero))
                    {
                        // The zone consists only of NDO time, so it is recoded whole.
                        if (strefaCzas == strefa.Czas)
                        {
                            this.ZmienDefinicje(strefa, dSnp, trans, log);
                        }
                        else
                        {
                            // A mixed zone keeps its non-NDO part with NDOCzas cleared, and its
                            // NDO part becomes a paid zone appended after it. For example Czas 8h
                            // with NDOCzas 2h becomes a 6h zone plus a 2h paid zone.
                            ZmienCzas(strefa, strefa.Czas - strefaCzas, Time.Zero, trans, strefa.Features.GetInt("NDODni"));
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, strefaCzas, strefaCzas, 0, session, trans, log);
                        }
                    }
                    else if (wyliczonyCzas < strefaCzas && wyliczonyCzas > Time.Zero)
                    {
                        if (strefaCzas == strefa.Czas)
                        {
                            // Partial conversion of a pure NDO zone. The zone keeps strefaCzas
                            // minus wyliczonyCzas as both its length and its NDOCzas, and the
                            // converted part is appended as paid.
                            ZmienCzas(strefa, strefaCzas - wyliczonyCzas, strefaCzas - wyliczonyCzas, trans, strefa.Features.GetInt("NDODni"));
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, trans, log);
                        }
                        else
                        {
                            // Mixed zone, partial conversion. For example Czas 8h, NDOCzas 3h and
                            // 1h to convert give a 7h zone with NDOCzas 2h and a 1h paid zone
                            // after it.
                            ZmienCzas(strefa, strefa.Czas - wyliczonyCzas, strefaCzas - wyliczonyCzas, trans, strefa.Features.GetInt("NDODni"));
                            // EDYTUJ ISTNIEJACA STREFE - TYLKO ZMIANA CZASU
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, trans, log);

                        }
                    }
                    // Same running decrement as in the time-only branch: once the remainder
                    // reaches zero, later zones fail the "> Time.Zero" guards.
                    wyliczonyCzas -= strefaCzas;
                }
            }
            else if (wyliczonyCzas == Time.Zero)
            {
                // Days-only case: NDO zones that are wholly NDO time are left alone, the rest are
                // recoded and their NDO time split off.
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {
                    if (strefa.Definicja.Kod != "NDO")
                        continue;
                    Time strefaCzas = strefa.Features.GetTime("NDOCzas");
                    // Zones made up entirely of NDO time are left as they are.
                    if (strefa.Czas == strefaCzas) continue;

                    // With no NDO time the NDO zone represents only days, so it is recoded to paid
                    // in full.
                    if (strefaCzas == Time.Zero)
                    {
                        this.ZmienDefinicje(strefa, dSnp, trans, log);
                        continue;
                    }

                    // The NDO definition is looked up by code and the first match is taken. It is
                    // used for the zone that will hold the split-off NDO time.
                    DefinicjaStrefy dSnd = KalendModule.GetInstance(session).DefinicjeStref.WgKodu["NDO"].CreateView().GetFirst();
                    // Start, days and length are captured before the zone is edited, so the
                    // appended zone's start is computed from the original values.
                    Time odGodziny = strefa.OdGodziny;
                    int ndoDni = strefa.Features.GetInt("NDODni");
                    Time czas = strefa.Czas;

                    // The zone becomes paid over its non-NDO part, with NDOCzas cleared and NDODni
                    // kept. A new NDO zone follows it holding only the NDO time. Example: 8:00 for
                    // 10h with NDOCzas 2h becomes paid 8:00 for 8h plus NDO 16:00 for 2h.
                    this.ZmienDefinicje(strefa, dSnp, trans, log);
                    this.ZmienOdGodziny(strefa, odGodziny, trans);
                    this.ZmienCzas(strefa, czas - strefaCzas, Time.Zero, trans, ndoDni);
                    this.DodajStrefe(dzienPracy, dSnd, odGodziny + czas - strefaCzas, strefaCzas, strefaCzas, 0, session, trans, log);
                }
            }
            else
            {
                // Both days and time are partly converted. The first pass splits the mixed NDO
                // zones exactly as in the days-only branch, and a second pass then converts time.
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {
                    if (strefa.Definicja.Kod != "NDO")
                        continue;
                    Time strefaCzas = strefa.Features.GetTime("NDOCzas");
                    if (strefa.Czas == strefaCzas) continue;

                    if (strefaCzas == Time.Zero)
                    {
                        this.ZmienDefinicje(strefa, dSnp, trans, log);
                        continue;
                    }

                    DefinicjaStrefy dSnd = KalendModule.GetInstance(session).DefinicjeStref.WgKodu["NDO"].CreateView().GetFirst();
                    Time odGodziny = strefa.OdGodziny;
                    int ndoDni = strefa.Features.GetInt("NDODni");
                    Time czas = strefa.Czas;

                    this.ZmienDefinicje(strefa, dSnp, trans, log);
                    this.ZmienOdGodziny(strefa, odGodziny, trans);
                    this.ZmienCzas(strefa, czas - strefaCzas, Time.Zero, trans, ndoDni);
                    this.DodajStrefe(dzienPracy, dSnd, odGodziny + czas - strefaCzas, strefaCzas, strefaCzas, 0, session, trans, log);
                }

                // The list is rebuilt because the first pass added NDO zones that the old snapshot
                // lacks. Those zones have Czas equal to NDOCzas, so the second pass treats them as
                // pure NDO zones.
                _strefaDniaArray = new ArrayList(dzienPracy.Strefy);
                _strefaDniaArray.Sort(comparer);
                _strefaDniaArray.Reverse();

                // Same time conversion as in the branch where wyliczoneDni is 0, run over the
                // rebuilt, latest-first list.
                foreach (StrefaPracy strefa in _strefaDniaArray)
                {
                    Time strefaCzas = strefa.Features.GetTime("NDOCzas");
                    if (strefaCzas <= Time.Zero) continue;

                    if ((wyliczonyCzas >= strefaCzas) && (wyliczonyCzas > Time.Zero))
                    {
                        if (strefaCzas == strefa.Czas)
                        {
                            this.ZmienDefinicje(strefa, dSnp, trans, log);
                        }
                        else
                        {
                            ZmienCzas(strefa, strefa.Czas - strefaCzas, Time.Zero, trans, strefa.Features.GetInt("NDODni"));
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, strefaCzas, strefaCzas, 0, session, trans, log);
                        }
                    }
                    else if (wyliczonyCzas < strefaCzas && wyliczonyCzas > Time.Zero)
                    {
                        if (strefaCzas == strefa.Czas)
                        {
                            ZmienCzas(strefa, strefaCzas - wyliczonyCzas, strefaCzas - wyliczonyCzas, trans, strefa.Features.GetInt("NDODni"));
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, trans, log);
                        }
                        else
                        {
                            ZmienCzas(strefa, strefa.Czas - wyliczonyCzas, strefaCzas - wyliczonyCzas, trans, strefa.Features.GetInt("NDODni"));
                            this.DodajStrefe(dzienPracy, dSnp, strefa.Praca.DoGodziny, wyliczonyCzas, wyliczonyCzas, 0, session, trans, log);

                        }
                    }
                    wyliczonyCzas -= strefaCzas;
                }
            }
            // Whatever branch ran, the transaction is committed once more at the end.
            trans.Commit();
        }

        /// <summary>
        /// Zmienia czas strefy
        /// </summary>
        /// <param name="sp">Strefa pracy</param>
        /// <param name="czas">Nowy czas strefy</param>
        /// <param name="ndoCzas">Czas do odebrania</param>
        /// <param name="ndoDni">Dni do odebrania</param>
        /// <param name="trans">Transakcja bazodanowa</param>
        public void ZmienCzas(StrefaPracy sp, Time czas, Time ndoCzas, ITransaction trans, int ndoDni = 0)
        {
            // Both NDO features are overwritten. A caller that omits ndoDni therefore clears the
            // zone's days to 0.
            sp.Praca.Czas = czas;
            sp.Features["NDOCzas"] = ndoCzas;
            sp.Features["NDODni"] = ndoDni;
            sp.Features["NadgodzinyZmienione"] = true;
            trans.Commit();
        }

        /// <summary>
        /// Zmienia definicję strefy pracy
        /// </summary>
        /// <param name="strefaPracy">Strefa pracy</param>
        /// <param name="definicjaStrefyPracy">Definicja strefy pracy</param>
        /// <param name="trans">Transakcja bazodanowa</param>
        public void ZmienDefinicje(StrefaPracy strefaPracy, DefinicjaStrefy definicjaStrefyPracy, ITransaction trans, Log log)
        {
            // Start and length are read before the definition is swapped and written back after
            // it, so the zone ends with the hours it had before. The NDO features are not changed.
            Time odGodziny = strefaPracy.Praca.OdGodziny;
            Time czas = strefaPracy.Praca.Czas;
            log.WriteLine($" - Dzien: {strefaPracy.Dzien.Data} - {strefaPracy.Dzien.Data.DayOfWeek}, zamieniam strefe {strefaPracy.Definicja.Kod} na strefe {definicjaStrefyPracy.Kod}: Od godziny {odGodziny} czas {czas}");

            strefaPracy.Definicja = definicjaStrefyPracy;
            strefaPracy.Praca.OdGodziny = odGodziny;
            strefaPracy.Praca.Czas = czas;
            strefaPracy.Features["NadgodzinyZmienione"] = true;
            trans.Commit();
        }

        /// <summary>
        /// Zmienia godzinę rozpoczęca w strefie
        /// </summary>
        /// <param name="sp">Strefa pracy</param>
        /// <param name="odGodziny">Nowa godzina rozpoczęcia strefy</param>
        /// <param name="trans">Transakcja</param>
        public void ZmienOdGodziny(StrefaPracy sp, Time odGodziny, ITransaction trans)
        {
            // Only the start changes. Length and the NDO features stay as they are.
            sp.Praca.OdGodziny = odGodziny;
            sp.Features["NadgodzinyZmienione"] = true;
            trans.Commit();
        }

        /// <summary>
        /// Wylicza ile dni trzeba przesunąć do strefy płatnej
        /// </summary>
        /// <param name="doZmianyDni">Dni do przesunięcia</param>
        /// <param name="sumaDniDniaPracy">Suma dni występujących w strefie</param>
        /// <returns>Wyliczone dni do przesunięcia</returns>
        public int WyliczDniDoZmiany(int doZmianyDni, int sumaDniDniaPracy)
        {
            // All or nothing: the day's full day count is returned only when the remainder covers
            // it, otherwise 0. For example 3 left with a day of 2 gives 2, and 1 left with a day
            // of 2 gives 0.
            int wyliczoneDni = 0;
            if (doZmianyDni >= sumaDniDniaPracy)
            {
                wyliczoneDni = sumaDniDniaPracy;
            }
            return wyliczoneDni;
        }

        /// <summary>
        /// Wylicza ile czasu trzeba przesunąć do strefy płatnej
        /// </summary>
        /// <param name="doZmianyCzas">Czas do przesunięcia</param>
        /// <param name="sumaCzasuDniaPracy">Suma czasu w strefie</param>
        /// <returns>Wyliczony czas do przesunięcia</returns>
        public Time WyliczGodzinyDoZmiany(Time doZmianyCzas, Time sumaCzasuDniaPracy)
        {
            // The smaller of the two values. With 5h left and a day holding 3h the result is 3h,
            // and with 1h left it is 1h.
            return (doZmianyCzas >= sumaCzasuDniaPracy) ? sumaCzasuDniaPracy : doZmianyCzas;
        }

        /// <summary>
        /// Sumuje dni do odbioru ze strefy pracy
        /// </summary>
        /// <param name="sTStrefy">Strefa pracy</param>
        /// <returns>Suma dni w strefie pracy</returns>
        public int SumujDniDoOdbioruZeStrefyPracy(SubTable sTStrefy)
        {
            // Every row of the subtable is summed with no code filter, so the caller's row
            // condition decides which zones count. The action uses it for both the NDO and the ONG
            // subtables.
            int sumaDni = 0;
            foreach (StrefaPracy strefaPracy in sTStrefy)
            {
                sumaDni += strefaPracy.Features.GetInt("NDODni");
            }

            return sumaDni;
        }

        /// <summary>
        /// Sumuje godziny do odbioru ze strefy pracy
        /// </summary>
        /// <param name="sTStrefy">Strefa pracy</param>
        /// <returns>Suma godzin w strefie</returns>
        public Time SumujGodzinyDoOdbioruZeStrefyPracy(SubTable sTStrefy)
        {
            // Time counterpart of SumujDniDoOdbioruZeStrefyPracy. It sums NDOCzas over every row
            // of the given subtable.
            Time sumaCzas = Time.Zero;
            foreach (StrefaPracy strefaPracy in sTStrefy)
            {
                sumaCzas += strefaPracy.Features.GetTime("NDOCzas");
            }

            return sumaCzas;
        }

        /// <summary>
        /// Sumuje dni do odbioru ze wszystkich stref pracy w danym dniu pracy
        /// </summary>
        /// <param name="dzienPracy">Dzień pracy</param>
        /// <returns>Suma dni w dniu pracy</returns>
        public int SumujDniDoOdbioruZDniaPracy(DzienPracy dzienPracy)
        {
            // Unlike the subtable sums, only zones whose definition code is NDO are counted here.
            int sumaDni = 0;
            foreach (StrefaPracy strefaPracy in dzienPracy.Strefy)
            {
                if (strefaPracy.Definicja.Kod == "NDO")
                {
                    sumaDni += strefaPracy.Features.GetInt("NDODni");
                }
            }

            return sumaDni;
        }

        /// <summary>
        /// Sumuje godziny do odbioru ze wszystkich stref pracy w danym dniu pracy
        /// </summary>
        /// <param name="dzienPracy">Dzień pracy</param>
        /// <returns>Suma godzin w dniu pracy</returns>
        public Time SumujGodzinyDoOdbioruZDniaPracy(DzienPracy dzienPracy)
        {
            // Only NDO-coded zones contribute their NDOCzas to the day's total.
            Time sumaCzas = Time.Zero;
            foreach (StrefaPracy strefaPracy in dzienPracy.Strefy)
            {
                if (strefaPracy.Definicja.Kod == "NDO")
                {
                    sumaCzas += strefaPracy.Features.GetTime("NDOCzas");
                }
            }

            return sumaCzas;
        }


        //zmienianie nadgodzin z nadgodzin do odebrania na nadgodziny platne
        [Context]
        public Soneta.Business.Context Ctx { get; set; }
        /// <summary>
        /// Params.Data selects the date whose overtime settlement period is processed for each
        /// employee.
        /// </summary>
        [Context]
        public ZmianaNadgodzinWorkerParams Params { get; set; }
        /// <summary>
        /// The employees the action runs on. Each one is reloaded by ID in a fresh session before
        /// it is edited.
        /// </summary>
        [Context]
        public Soneta.Kadry.Pracownik[] Pracownicy { get; set; }
        

        /// <summary>
        /// In Progress mode the Trace.Write calls with the "Progress" category drive the progress
        /// bar.
        /// </summary>
        [Action("DorbeNor Tools\\EVNEVIO\\Zmiana nadgodziny",
        Description = "Zmiana nadgodzin z nadgodzin do odebrania na nadgodziny płatne dla aktualnego okresu rozliczeniowego",
        Priority = 1000,
        Target = ActionTarget.Menu | ActionTarget.ToolbarWithText,
        Mode = ActionMode.Progress,
        Icon = ActionIcon.Run)]
        public void PrzeniesienieNadgodzin()
        {
            Log log = new Log("Zmianana nadgodzin", true);
            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana nadgodzin Start");
            log.WriteLine("---------------------------------------------------------------------------");


            //progress bar
            int i = 0;

           foreach (Pracownik p in Pracownicy)
            {
                Trace.Write("Przetwarzany pracownik: " + Pracownicy[i], "Progress");

                // Each employee gets its own session built from a clone of the context. All edits
                // are made on the employee reloaded into that session.
                var ctx = Ctx.Clone(p.Session);
                using (var session = ctx.Login.CreateSession(false, false))
                {
                    Pracownik pracownik = KadryModule.GetInstance(session).Pracownicy[p.ID];

                    var kalendMod = KalendModule.GetInstance(session);

                    FromTo okresRozliczeniowy = pracownik.WyliczOkresRoliczeniowyNadgodzin(Params.Data);
                    log.WriteLine("---------------------------------------------------------------------------");
                    log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko );
                    log.WriteLine("Okres rozliczeniowy: " + okresRozliczeniowy.ToString());

                    // Logout(true) opens the editing transaction that every helper receives and
                    // commits through.
                    using (var t = session.Logout(true))
                    {

                    

                        // The NDO and ONG zone sets are limited to this employee's days inside the
                        // settlement period.
                        RowCondition conditionNDO = new FieldCondition.Equal("Definicja.Kod", "NDO");
                        conditionNDO = conditionNDO & new FieldCondition.Equal("Dzien.Pracownik", pracownik) & new FieldCondition.Contain("Dzien.Data", okresRozliczeniowy);
                        SubTable sTstrefyNDO = kalendMod.StrefyPracy.WgDefinicja[conditionNDO];

                        RowCondition conditionONG = new FieldCondition.Equal("Definicja.Kod", "ONG");
                        conditionONG = conditionONG & new FieldCondition.Equal("Dzien.Pracownik", pracownik) & new FieldCondition.Contain("Dzien.Data", okresRozliczeniowy);
                        SubTable sTstrefyONG = kalendMod.StrefyPracy.WgDefinicja[conditionONG];

                        RowCondition condition = new FieldCondition.Equal("Pracownik", pracownik) & new FieldCondition.Contain("Data", okresRozliczeniowy);

                        SubTable sTdni = kalendMod.DniPracy.WgPracownik[condition];
                        // The paid target definition is looked up by code NP, and the first match
                        // is used.
                        DefinicjaStrefy dSnp = kalendMod.DefinicjeStref.WgKodu["NP"].CreateView().GetFirst();

                        log.WriteLine("---------------------------------------------------------------------------");                        
                        if (sTstrefyNDO.Count > 0)
                        {
                            Time sumaCzas = this.SumujGodzinyDoOdbioruZeStrefyPracy(sTstrefyNDO);
                            Time sumaCzasOdebrane = this.SumujGodzinyDoOdbioruZeStrefyPracy(sTstrefyONG);
                            int sumaDni = this.SumujDniDoOdbioruZeStrefyPracy(sTstrefyNDO);
                            int sumaDniOdebrane = this.SumujDniDoOdbioruZeStrefyPracy(sTstrefyONG);

                            log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko + ", Okres: " + okresRozliczeniowy);
                            log.WriteLine("Nadgodziny do odebrania: " + sumaCzas);
                            log.WriteLine("Nadgodziny odebrane: " + sumaCzasOdebrane);
                            log.WriteLine("Dni do odebrania: " + sumaDni);
                            log.WriteLine("Dni odebrane: " + sumaDniOdebrane);                            

                            // The amount to convert is the NDO total minus the ONG total. For
                            // example 10h to collect with 4h collected gives 6h to make paid.
                            Time doZmianyCzas = sumaCzas - sumaCzasOdebrane;
                            int doZmianyDni = sumaDni - sumaDniOdebrane;

                            log.WriteLine("Nadgodziny do zmiany na płatne: " + doZmianyCzas);
                            log.WriteLine("Dni do zmiany na płatne: " + doZmianyDni);

                            // Days are sorted by date and then reversed, so the latest overtime in
                            // the period is converted first.
                            ArrayList _dzienArray = new ArrayList(sTdni.CreateView());
                            IComparer comparer = new DzienPracyComparer();
                            _dzienArray.Sort(comparer);
                            _dzienArray.Reverse();

                            foreach (DzienPracy dzienPracy in _dzienArray)
                            {
                                if (this.CzySaDniCzasDoZmiany(doZmianyDni, doZmianyCzas) == false)
                                    break;
                                Time sumaCzasDniaPracy = this.SumujGodzinyDoOdbioruZDniaPracy(dzienPracy);
                                int sumaDniDniaPracy = this.SumujDniDoOdbioruZDniaPracy(dzienPracy);

                                if (this.CzyWystapilyNadgodziny(sumaDniDniaPracy, sumaCzasDniaPracy))
                                {
                                    // What this day contributes is capped by both the day's own
                                    // NDO sums and the remainder. The remainder is then reduced by
                                    // the same amounts.
                                    Time wyliczonyCzas = this.WyliczGodzinyDoZmiany(doZmianyCzas, sumaCzasDniaPracy);
                                    int wyliczonedni = this.WyliczDniDoZmiany(doZmianyDni, sumaDniDniaPracy);

                                    this.ZmienNadgodziny(dzienPracy, dSnp, sumaDniDniaPracy, sumaCzasDniaPracy, wyliczonedni, wyliczonyCzas, session, t, log);

                                    this.PrzeliczNadgodzinyDoZmiany(ref doZmianyDni, ref doZmianyCzas, wyliczonedni, wyliczonyCzas);                                    
                                }
                                // Every visited day is marked changed and committed, including
                                // days with no NDO zones.
                                dzienPracy.OnChanged(true);
                                t.Commit();
                            }

                        }
                        else
                        {
                            log.WriteLine("Pracownik: " + pracownik.Kod + " : " + pracownik.ImięNazwisko);
                            log.WriteLine("Nie posiada nadgodzin do zmiany na płatne.");
                        }
                        t.Commit();
                    }
                    session.Save();
                    
                }

                // A second session re-reads the employee and marks each existing day of the period
                // as changed, committing after each one. Dates with no day record are skipped.
                using (var session = ctx.Login.CreateSession(false, false))
                {
                    using (var t2 = session.Logout(true))
                    {
                        FromTo okresRozliczeniowy = p.WyliczOkresRoliczeniowyNadgodzin(Params.Data);
                        Pracownik pracownik = KadryModule.GetInstance(session).Pracownicy[p.ID];
                        foreach (Date date in okresRozliczeniowy)
                        {
                            DzienPracy currentDzien = pracownik.DniPracy[date];
                            if (currentDzien == null)
                                continue;
                            currentDzien.OnChanged(true);
                            t2.Commit();
                        }                        
                    }
                    session.Save();
                }
                // update pasek
                Trace.Write((100 * i) / Pracownicy.Length, "Progress");
                i++;
               
            }
            log.WriteLine("---------------------------------------------------------------------------");
            log.WriteLine("Zmianana nadgodzin End");
            log.WriteLine("---------------------------------------------------------------------------");
            Trace.Write(-1, "Progress");
        }
    }


    /// <summary>
    /// Parameter object for the action. Its context supplies the required Data date.
    /// </summary>
    public class ZmianaNadgodzinWorkerParams : ContextBase
    {
        public ZmianaNadgodzinWorkerParams(Context context) : base(context)
        {
        }

        [Required]
        public Date Data { get; set; }
    }

}
