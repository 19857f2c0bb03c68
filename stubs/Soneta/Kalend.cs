// Stand-in for the host's API (Soneta.Kalend: calendars, plan and work days, zones, calculators), written for this add-on; not the product.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Kalend
{
    public enum TypDnia { Pracy, Wolny, Świąteczny }

    public class KalendModule
    {
        private readonly Session session;
        private KalendModule(Session session) => this.session = session;
        public static KalendModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public DniPracyTable DniPracy => new(session);
        public Table<DzienKalendarzaBase> DniKalendarza => new(session);
        public StrefyPracyTable StrefyPracy => new(session);
        public Table<StrefaKalendarza> StrefyKalandarza => new(session);
        public DefinicjeStrefTable DefinicjeStref => new(session);
        public DefinicjeDniTable DefinicjeDni => new(session);
    }

    public class DniPracyTable : Table<DzienPracy>
    {
        internal DniPracyTable(Session session) : base(session) { }
        public SubKey<DzienPracy> WgPracownik => new(this, d => [d.Pracownik, d.Data]);
    }

    public class StrefyPracyTable : Table<StrefaPracy>
    {
        internal StrefyPracyTable(Session session) : base(session) { }
        public SubKey<StrefaPracy> WgDefinicja => new(this, s => [s.Definicja]);
    }

    public class DefinicjeStrefTable : Table<DefinicjaStrefy>
    {
        internal DefinicjeStrefTable(Session session) : base(session) { }
        public SubKey<DefinicjaStrefy> WgKodu => new(this, d => [d.Kod]);
    }

    public class DefinicjeDniTable : Table<DefinicjaDnia>
    {
        internal DefinicjeDniTable(Session session) : base(session) { }
        public Key<DefinicjaDnia> WgNazwy => new(this, d => [d.Nazwa]);
        public SubKey<DefinicjaDnia> WgKodu => new(this, d => [d.Kod]);
    }

    public interface IDzien
    {
        Date Data { get; }
    }

    /// <summary>A zone definition; a break (Przerwa) does not count into the day's work time.</summary>
    [Table("DefinicjeStref")]
    public class DefinicjaStrefy : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public bool Przerwa { get; set; }
        public override string ToString() => Kod;
    }

    /// <summary>A day definition: its type, its own start and work time, and its zones (such as a break).</summary>
    [Table("DefinicjeDni")]
    public class DefinicjaDnia : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public TypDnia Typ { get; set; }
        public CzasStrefy Praca { get; } = new();
        public List<StrefaDefinicjiDnia> Strefy { get; } = [];
        public override string ToString() => Nazwa;
    }

    /// <summary>Start and length of a zone; DoGodziny is OdGodziny + Czas, and setting it sets Czas.</summary>
    public class CzasStrefy
    {
        public Time OdGodziny { get; set; } = Time.Zero;
        public Time Czas { get; set; } = Time.Zero;

        public Time DoGodziny
        {
            get => OdGodziny + Czas;
            set => Czas = value - OdGodziny;
        }

        public bool IsReadOnlyOdGodziny() => false;
        public bool IsReadOnlyCzas() => false;
        public bool IsReadOnlyDoGodziny() => false;
    }

    public abstract class StrefaDnia : Row
    {
        public DefinicjaStrefy Definicja { get; set; }
        public CzasStrefy Praca { get; } = new();
        public Time OdGodziny => Praca.OdGodziny;
        public Time Czas => Praca.Czas;

        /// <summary>Start and work time of a day made of these zones: the earliest start, and the zones' time less breaks.</summary>
        internal static CzasStrefy CzasDnia(IEnumerable<StrefaDnia> strefy) => new()
        {
            OdGodziny = strefy.Select(s => s.OdGodziny).DefaultIfEmpty(Time.Zero).Min(),
            Czas = strefy.Where(s => s.Definicja?.Przerwa != true).Aggregate(Time.Zero, (suma, s) => suma + s.Czas),
        };
    }

    public class StrefaDefinicjiDnia : StrefaDnia
    {
        public StrefaDefinicjiDnia(DefinicjaStrefy definicja, Time odGodziny, Time czas)
        {
            Definicja = definicja;
            Praca.OdGodziny = odGodziny;
            Praca.Czas = czas;
        }
    }

    [Table("StrefyPracy")]
    public class StrefaPracy : StrefaDnia
    {
        public StrefaPracy(DzienPracy dzien) => (Dzien, Session) = (dzien, dzien.Session);

        public DzienPracy Dzien { get; }
        public bool GetCanDelete() => true;
    }

    [Table("StrefyKalendarza")]
    public class StrefaKalendarza : StrefaDnia
    {
        public StrefaKalendarza(DzienKalendarzaBase dzien) => (Dzien, Session) = (dzien, dzien.Session);

        public DzienKalendarzaBase Dzien { get; }
    }

    [Table("DniPracy")]
    public class DzienPracy : Row, IDzien
    {
        public Pracownik Pracownik { get; }
        public Date Data { get; }
        public DzienPracy(Pracownik pracownik, Date data) => (Pracownik, Data, Session) = (pracownik, data, pracownik.Session);

        public SubTable<StrefaPracy> Strefy => Query<StrefaPracy>(s => s.Dzien == this);
        public CzasStrefy Praca => StrefaDnia.CzasDnia(Strefy);
        public Time OdGodziny => Praca.OdGodziny;
        public Time Czas => Praca.Czas;

        /// <summary>The stand-in keeps no values derived from the zones, so there is nothing to recalculate.</summary>
        public void OnChanged(bool recalculate) { }
    }

    /// <summary>A day of a calendar or of an employee's plan, with its definition and zones.</summary>
    [Table("DniKalendarza")]
    public abstract class DzienKalendarzaBase : Row, IDzien
    {
        private DefinicjaDnia definicja;

        public Date Data { get; protected init; }

        /// <summary>Set on a day already added, it gives the day the definition's zones in place of its own.</summary>
        public DefinicjaDnia Definicja
        {
            get => definicja;
            set
            {
                definicja = value;
                if (ID == 0 || value == null)
                    return;
                foreach (var strefa in Strefy.ToList())
                    strefa.Delete();
                foreach (var wzor in value.Strefy)
                {
                    var strefa = Session.AddRow(new StrefaKalendarza(this) { Definicja = wzor.Definicja });
                    strefa.Praca.OdGodziny = wzor.OdGodziny;
                    strefa.Praca.Czas = wzor.Czas;
                }
            }
        }

        public SubTable<StrefaKalendarza> Strefy => Query<StrefaKalendarza>(s => s.Dzien == this);
        public CzasStrefy Praca => StrefaDnia.CzasDnia(Strefy);
        public Time OdGodziny => Praca.OdGodziny;
        public Time Czas => Praca.Czas;
    }

    public class DzienPlanu : DzienKalendarzaBase
    {
        public DzienPlanu(Pracownik pracownik, Date data) => (Pracownik, Data, Session) = (pracownik, data, pracownik.Session);
        public Pracownik Pracownik { get; }
    }

    public class DzienKalendarza : DzienKalendarzaBase
    {
        public DzienKalendarza(Kalendarz kalendarz, Date data) => (Kalendarz, Data, Session) = (kalendarz, data, kalendarz.Session);
        public Kalendarz Kalendarz { get; }
    }

    /// <summary>
    /// A working-time calendar: its working-day and day-off definitions, explicit days, and the overtime settlement length in months.
    /// </summary>
    [Table("Kalendarze")]
    public class Kalendarz : Row
    {
        public string Nazwa { get; set; }
        public DefinicjaDnia DefinicjaDnia { get; set; }
        public DefinicjaDnia DefinicjaWolna { get; set; }
        public int MiesiaceRozliczenia { get; set; } = 1;
        public DniKalendarza Dni => new(Query<DzienKalendarza>(d => d.Kalendarz == this));
        public override string ToString() => Nazwa;
    }

    public class DniKalendarza(IEnumerable<DzienKalendarza> dni)
    {
        public DzienKalendarza this[Date date] => dni.FirstOrDefault(d => d.Data == date);
    }

    /// <summary>What a calculator gives for a day: its definition and the absences that day.</summary>
    public class DzienKalkulatora
    {
        public DefinicjaDnia Definicja { get; init; }
        public Nieobecność[] Nieobecności { get; init; }
        public bool NieobecnośćCałyDzień => Nieobecności?.Any(n => n.CałyDzień) == true;
    }

    /// <summary>
    /// Resolves a day: the employee's plan day, else the calendar's day, else the calendar's working or day-off definition
    /// (weekends and holidays off).
    /// </summary>
    public class KalkulatorPlanu(Pracownik pracownik)
    {
        internal Pracownik Pracownik { get; } = pracownik;

        public void LoadOkres(FromTo okres) { }

        public DzienKalkulatora this[Date date]
        {
            get
            {
                var kalendarz = Pracownik[date].Etat.Kalendarz;
                var wolny = date.DayOfWeek is System.DayOfWeek.Saturday or System.DayOfWeek.Sunday || Date.IsHoliday(date);
                var definicja = Pracownik.DniPlanu[date]?.Definicja ?? kalendarz?.Dni[date]?.Definicja
                    ?? (wolny ? kalendarz?.DefinicjaWolna : kalendarz?.DefinicjaDnia);
                var nieobecnosci = Pracownik.Nieobecności.Where(n => n.Okres.Contains(date)).ToArray();
                return new DzienKalkulatora { Definicja = definicja, Nieobecności = nieobecnosci.Length > 0 ? nieobecnosci : null };
            }
        }
    }

    public class KalkulatorPracy : KalkulatorPlanu
    {
        public KalkulatorPracy(Pracownik pracownik) : base(pracownik) { }
        public KalkulatorPracy(KalkulatorPlanu kalkulatorPlanu) : base(kalkulatorPlanu.Pracownik) { }
    }

    public class KalkulatorPracownika(Pracownik pracownik)
    {
        public KalkulatorPlanu KalkPlanu => new(pracownik);
    }
}
