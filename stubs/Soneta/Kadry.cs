// Stand-in for the host's API (Soneta.Kadry: employees and their history), written for this add-on; not the product.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kalend;
using Soneta.Kasa;
using Soneta.Types;

namespace Soneta.Kadry
{
    public class KadryModule
    {
        private readonly Session session;
        private KadryModule(Session session) => this.session = session;
        public static KadryModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public PracownicyTable Pracownicy => new(session);
    }

    public class PracownicyTable : Table<Pracownik>
    {
        internal PracownicyTable(Session session) : base(session) { }
        public Key<Pracownik> WgKodu => new(this, p => [p.Kod]);
    }

    [Table("Pracownicy")]
    public class Pracownik : Row, IPodmiotKasowy, IŹródłoPowiązaniaStrukturyOrganizacyjnej
    {
        public string Kod { get; set; }
        public string Imię { get; set; } = "";
        public string Nazwisko { get; set; } = "";
        public string PESEL { get; set; } = "";
        public string ImięNazwisko => $"{Imię} {Nazwisko}";
        public string NazwiskoImię => $"{Nazwisko} {Imię}";
        public string Nazwa => NazwiskoImię;
        public Adres Adres => Historia.AdresZamieszkania;

        /// <summary>The employee's history: one record, whatever the date.</summary>
        public PracHistoria Historia { get; set; } = new();
        /// <summary>
        /// The date is ignored here, so every date gives the same history record; in the host, this
        /// indexer gives the employee's history record valid on that date.
        /// </summary>
        public PracHistoria this[Date date] => Historia;

        public List<Nieobecność> Nieobecności { get; } = [];
        public Nieobecność NieobecnośćWgDaty(Date date) => Nieobecności.FirstOrDefault(n => n.Okres.Contains(date));

        public DniPracownika<DzienPracy> DniPracy => new(Query<DzienPracy>(d => d.Pracownik == this));
        public DniPracownika<DzienPlanu> DniPlanu => new(Query<DzienPlanu>(d => d.Pracownik == this));
        public CzasyPracownika Czasy => new(this);

        /// <summary>
        /// The overtime settlement period holding the date: the calendar's number of months, counted from January.
        /// </summary>
        public FromTo WyliczOkresRoliczeniowyNadgodzin(Date date)
        {
            var months = System.Math.Max(1, this[date].Etat.Kalendarz?.MiesiaceRozliczenia ?? 1);
            var first = new Date(date.Year, (date.Month - 1) / months * months + 1, 1);
            return new FromTo(first, ((System.DateTime)first).AddMonths(months).AddDays(-1));
        }

        public override string ToString() => $"{NazwiskoImię} ({Kod})";
    }

    /// <summary>The employee's days of one kind, by date.</summary>
    public class DniPracownika<T>(IEnumerable<T> dni) where T : Row, IDzien
    {
        public T this[Date date] => dni.FirstOrDefault(d => d.Data == date);
    }

    public class CzasyPracownika(Pracownik pracownik)
    {
        public KalkulatorPracy KalkPracy => new(pracownik);
    }

    /// <summary>An absence; without CałyDzień it takes only some hours of the day.</summary>
    public class Nieobecność
    {
        public FromTo Okres { get; set; }
        public bool CałyDzień { get; set; } = true;
    }

    public class PracHistoria
    {
        public Etat Etat { get; set; } = new();
        public DokumentTożsamości Dokument { get; set; } = new();
        public Adres AdresZamieszkania { get; set; } = new();
        public Adres AdresZameldowania { get; set; } = new();
        public Adres AdresDoKorespondencji { get; set; } = new();
    }

    public class DokumentTożsamości
    {
        public string SeriaNumer { get; set; } = "";
    }

    public class Etat
    {
        public FromTo Okres { get; set; } = new(Date.MinValue, Date.MaxValue);
        public Kalendarz Kalendarz { get; set; }
        public Zaszeregowanie Zaszeregowanie { get; set; } = new();
        public Ubezpieczenia Ubezpieczenia { get; set; } = new();
    }

    public class Zaszeregowanie
    {
        public Fraction Wymiar { get; set; } = new(1, 1);
    }

    public class Ubezpieczenia
    {
        public Ubezpieczenie Emerytalne { get; set; } = new();
    }

    public class Ubezpieczenie
    {
        public Date Do { get; set; } = Date.MaxValue;
    }
}
