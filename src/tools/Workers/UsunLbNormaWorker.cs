/*
 * Removes the LB zone from an employee's plan over a chosen period, leaving one continuous work
 * zone per day. Each day is skipped with a log entry when a work day already exists, the day is
 * not a work day, or there is an hourly absence. An existing plan day keeps only its earliest
 * zone, stretched to the day's time. With no plan day, and a calendar day that has an LB zone, a
 * new PN plan day is created with one zone copying the calendar's start and length. All changes
 * happen in one nested session saved at the end.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System.Diagnostics;

[assembly: Worker(typeof(dorbenor.tools.Workers.UsunLbNormaWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers
{
    public class UsunLbNormaWorker
    {
        [Context]
        public Session Session { get; set; }

        /// <summary>
        /// The period iterated day by day and loaded into the work calculator.
        /// </summary>
        [Context]
        public FromTo Okres { get; set; }
        [Context]
        public Pracownik Pracownik { get; set; }

        [Action("DorbeNor Tools\\Usuń strefe LB",
         Mode = ActionMode.SingleSession)]
        public void UsunLb()
        {


            // The calculator is built on the context employee and loaded once for the whole
            // period; it is only read, for day type and absences.
            var kalkulatorPracy = new KalkulatorPracy(Pracownik);
            kalkulatorPracy.LoadOkres(Okres);
            using (Session nested = Session.Login.CreateSession(false, false))
            {
                using (ITransaction t = nested.Logout(true))
                {
                    Pracownik p = (Pracownik)nested[Pracownik];
                    var modulekalend = KalendModule.GetInstance(nested);
                    foreach (Date dzien in Okres)
                    {
                        RowCondition warunek = new FieldCondition.Equal("Data", dzien);
                        // Existing work days are found by employee and exact date.
                        DzienPracy dp = modulekalend.DniPracy.WgPracownik[p][warunek].FirstOrDefault();
                        var dzienKalendarza = kalkulatorPracy[dzien];
                        // Days with a work day already entered are left alone, since the plan is
                        // not changed there.
                        if (dp != null)
                        {
                            Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} dzien planu nie zosta zmieniony, dzien pracy jest stworzony", "LOG USUŃ LB");
                            continue;
                        }
                        if (dzienKalendarza.Definicja.Typ != TypDnia.Pracy)
                        {
                            Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} dzien planu nie zosta zmieniony, dzien pracy nie jest dniem pracy", "LOG USUŃ LB");
                            continue;
                        }

                        // Only absences that do not cover the whole day block the change; a
                        // full-day absence passes.
                        if (dzienKalendarza.Nieobecności != null && !dzienKalendarza.NieobecnośćCałyDzień)
                        {
                            Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} jest nieobecnosc godzinowa, dzien planu nie został zmieniony", "LOG USUŃ LB");
                            continue;
                        }

                        if (p.DniPlanu[dzien] is DzienPlanu dzienp)
                        {
                            if (dzienp.Definicja.Typ != TypDnia.Pracy)
                            {
                                Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} dzien planu nie zosta zmieniony, dzien planu nie jest dniem pracy", $"LOG USUŃ LB");
                                continue;
                            }

                            // A plan day without any LB zone needs no change.
                            if (dzienp.Strefy.All(x => x.Definicja.Kod != "LB"))
                            {
                                Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} dzien planu był stworzony, dzien nie został zmieniony nie było strefy LB", $"LOG USUŃ LB");
                                continue;
                            }

                            // The zone with the earliest start keeps its place and gets the plan
                            // day's full time; every later zone, LB included, is deleted. For
                            // example, PN 7:00–11:00, LB 11:00–11:30 and PN 11:30–15:30 become one
                            // zone from 7:00 lasting the day's time.
                            foreach (StrefaKalendarza sk in dzienp.Strefy.OrderBy(x => x.OdGodziny))
                            {
                                if (sk.ID == dzienp.Strefy.MinBy(x => x.OdGodziny).ID)
                                {
                                    sk.Praca.Czas = dzienp.Czas;
                                    continue;
                                }
                                sk.Delete();
                            }
                            // The transaction is committed after each changed day.
                            t.Commit();
                            continue;
                        }

                        // Without a plan day, the employee's calendar at that date decides.
                        var dk = p[dzien].Etat.Kalendarz.Dni[dzien];
                        if (dk.Definicja.Typ != TypDnia.Pracy)
                        {
                            Trace.WriteLine($"Pracownik: {p},W dniu {dzien} dzien planu nie zosta zmieniony, dzień nie jest dniem pracy", "LOG USUŃ LB");
                            continue;
                        }
                        if (dk.Strefy.All(x => x.Definicja.Kod != "LB"))
                        {
                            Trace.WriteLine($"Pracownik: {p}, W dniu {dzien} na dniu kalendarza nie ma strefy LB", "LOG USUŃ LB");
                            continue;
                        }
                        // A new plan day with the PN day definition replaces the calendar day for
                        // this date; its single PN zone copies the calendar day's start and time,
                        // for example 7:00 and 8:00.
                        dzienp = new DzienPlanu(p, dzien);
                        dzienp.Definicja = modulekalend.DefinicjeDni.WgKodu["PN"].FirstOrDefault();
                        modulekalend.DniKalendarza.AddRow(dzienp);
                        StrefaKalendarza strefa = new StrefaKalendarza(dzienp);
                        modulekalend.StrefyKalandarza.AddRow(strefa);
                        strefa.Definicja = modulekalend.DefinicjeStref.WgKodu["PN"].FirstOrDefault();
                        strefa.Praca.OdGodziny = dk.OdGodziny;
                        strefa.Praca.Czas = dk.Czas;
                        t.Commit();
                    }
                }
                // Saving the nested session writes every day committed during the loop.
                nested.Save();
            }
        }
    }
}
