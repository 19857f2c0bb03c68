// Stand-in for the host's API (Soneta.Core: company config, org structures, document definitions, register entries, addresses), written for this add-on; not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kasa;

namespace Soneta.Core
{
    public class CoreModule
    {
        private readonly Session session;
        private CoreModule(Session session) => this.session = session;
        public static CoreModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public CoreConfig Config => session.Database.Config;
        public StrukturyOrgTable StrukturyOrg => new(session);
        public ElementyStrOrgTable ElementyStrOrg => new(session);
        public DefElStrukturOrgTable DefElStrukturOrg => new(session);
        public Table<PowiązanieStrukturyOrganizacyjnej> PowiazaniaStrOrg => new(session);
        public DefDokumentowTable DefDokumentow => new(session);
        public Table<DokEwidencjiRow> DokEwidencji => new(session);

        /// <summary>An entry of the document register; adding and deleting one calls the handlers of DokEwidencjiSchema.</summary>
        [Table("DokEwidencji")]
        public class DokEwidencjiRow : Row
        {
            public Row Dokument { get; set; }
            protected internal override void OnAdded() => DokEwidencjiSchema.Raise(DokEwidencjiSchema.Added, this);
            protected internal override void OnDeleted() => DokEwidencjiSchema.Raise(DokEwidencjiSchema.Deleted, this);
        }

        /// <summary>Handlers of register entries, for the whole process; each handler given is called, as often as it was given.</summary>
        public static class DokEwidencjiSchema
        {
            internal static readonly List<Action<DokEwidencjiRow>> Added = [], Deleted = [];

            public static void AddOnAdded(Action<DokEwidencjiRow> handler) => Added.Add(handler);
            public static void AddOnDeleted(Action<DokEwidencjiRow> handler) => Deleted.Add(handler);

            internal static void Raise(List<Action<DokEwidencjiRow>> handlers, DokEwidencjiRow row) => handlers.ToList().ForEach(h => h(row));
        }
    }

    public static class CoreModuleExtensions
    {
        public static CoreModule GetInstance(this ISessionable sessionable) => CoreModule.GetInstance(sessionable);
    }

    public class StrukturyOrgTable : Table<StrukturaOrganizacyjna>
    {
        internal StrukturyOrgTable(Session session) : base(session) { }
        public Key<StrukturaOrganizacyjna> WgNazwy => new(this, s => [s.Nazwa]);
    }

    public class ElementyStrOrgTable : Table<ElementStrukturyOrganizacyjnej>
    {
        internal ElementyStrOrgTable(Session session) : base(session) { }
        public SubKey<ElementStrukturyOrganizacyjnej> WgKodu => new(this, e => [e.Struktura, e.Kod]);
    }

    public class DefElStrukturOrgTable : Table<DefinicjaElementuStrukturyOrganizacyjnej>
    {
        internal DefElStrukturOrgTable(Session session) : base(session) { }
        public Key<DefinicjaElementuStrukturyOrganizacyjnej> WgStruktura => new(this, d => [d.Struktura, d.Nazwa]);
    }

    public class DefDokumentowTable : Table<DefinicjaDokumentu>
    {
        internal DefDokumentowTable(Session session) : base(session) { }
        public Key<DefinicjaDokumentu> WgSymbolu => new(this, d => [d.Symbol]);
    }

    public class CoreConfig
    {
        public Firma Firma { get; } = new();
    }

    public class Firma
    {
        public Pieczątka Pieczątka { get; } = new();
        public Adres AdresSiedziby { get; set; } = new();
    }

    public class Pieczątka
    {
        public string Nazwa { get; set; } = "";
        public string NazwaSkrócona { get; set; } = "";
    }

    public class Adres
    {
        public string Ulica { get; set; } = "";
        public string NrDomu { get; set; } = "";
        public string KodPocztowyS { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
        public string KodKraju { get; set; } = "PL";
        public string Linia1 => $"{Ulica} {NrDomu}".Trim();
        public string Linia2 => $"{KodPocztowyS} {Miejscowosc}".Trim();

        /// <summary>An address in this stand-in can always be edited.</summary>
        public bool IsReadOnly() => false;

        public override string ToString() => $"{Linia1}, {Linia2}";
    }

    [Table("DefDokumentow")]
    public class DefinicjaDokumentu : Row
    {
        public string Symbol { get; set; }
    }

    public interface IŹródłoPowiązaniaStrukturyOrganizacyjnej { }

    [Table("StrukturyOrg")]
    public class StrukturaOrganizacyjna : Row
    {
        public string Nazwa { get; set; }
        public ElementStrukturyOrganizacyjnej Root => Query<ElementStrukturyOrganizacyjnej>(e => e.Struktura == this && e.Parent == null).FirstOrDefault();
        public SubTable<ElementStrukturyOrganizacyjnej> WszystkieElementy => Query<ElementStrukturyOrganizacyjnej>(e => e.Struktura == this);
        public override string ToString() => Nazwa;
    }

    [Table("DefElStrukturOrg")]
    public class DefinicjaElementuStrukturyOrganizacyjnej : Row
    {
        public StrukturaOrganizacyjna Struktura { get; set; }
        public string Nazwa { get; set; }
    }

    [Table("ElementyStrOrg")]
    public class ElementStrukturyOrganizacyjnej : Row
    {
        /// <summary>The root element of a structure.</summary>
        public ElementStrukturyOrganizacyjnej(StrukturaOrganizacyjna struktura) => (Struktura, Session) = (struktura, struktura.Session);
        public ElementStrukturyOrganizacyjnej(ElementStrukturyOrganizacyjnej parent) => (Struktura, Parent, Session) = (parent.Struktura, parent, parent.Session);

        public StrukturaOrganizacyjna Struktura { get; }
        public ElementStrukturyOrganizacyjnej Parent { get; }
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public DefinicjaElementuStrukturyOrganizacyjnej Definicja { get; set; }
        public SubTable<ElementStrukturyOrganizacyjnej> Elementy => Query<ElementStrukturyOrganizacyjnej>(e => e.Parent == this);
        /// <summary>Every element below this one, in the order they were added.</summary>
        public SubTable<ElementStrukturyOrganizacyjnej> WszystkieElementy => Query<ElementStrukturyOrganizacyjnej>(e => e != this && IsAncestorOf(e));
        public SubTable<ElementStrukturyOrganizacyjnej> WszystkieSubElementy => WszystkieElementy;
        public SubTable<PowiązanieStrukturyOrganizacyjnej> Powiązania => Query<PowiązanieStrukturyOrganizacyjnej>(p => p.Element == this);

        private bool IsAncestorOf(ElementStrukturyOrganizacyjnej element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e == this)
                    return true;
            return false;
        }

        public override string ToString() => Kod;
    }

    /// <summary>A link of a source (an employee) to an element of a structure.</summary>
    [Table("PowiazaniaStrOrg")]
    public class PowiązanieStrukturyOrganizacyjnej(ElementStrukturyOrganizacyjnej element, IŹródłoPowiązaniaStrukturyOrganizacyjnej zrodlo) : Row
    {
        public ElementStrukturyOrganizacyjnej Element { get; } = element;
        public IŹródłoPowiązaniaStrukturyOrganizacyjnej Zrodlo { get; } = zrodlo;
    }

    /// <summary>A business partner that is not an employee.</summary>
    [Table("Kontrahenci")]
    public class Kontrahent : Row, IPodmiotKasowy
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public Adres Adres { get; set; } = new();
        public override string ToString() => Nazwa;
    }
}
