// Stand-in for the host's API (Soneta.Deklaracje), written for this add-on; not the product.
using System.Linq;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Types;

namespace Soneta.Deklaracje
{
    public class DeklaracjeModule
    {
        private readonly Session session;
        private DeklaracjeModule(Session session) => this.session = session;
        public static DeklaracjeModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public DeklaracjeTable Deklaracje => new(session);
    }

    public class DeklaracjeTable : Table<Deklaracja>
    {
        internal DeklaracjeTable(Session session) : base(session) { }
        public SubKey<Deklaracja> WgDefinicja => new(this, d => [d.Definicja]);
    }

    [Table("Deklaracje")]
    public class Deklaracja : Row
    {
        public DefinicjaDokumentu Definicja { get; set; }
        public string Numer { get; set; }
        public FromTo Okres { get; set; }
        public Row Podmiot { get; set; }
        public Deklaracja DeklaracjaKorygowana { get; set; }
        public SubTable<Attachment> Attachments => Query<Attachment>(a => a.Parent == this);
        public bool IsAttachment => Attachments.Any();
        public override string ToString() => Numer;
    }
}
