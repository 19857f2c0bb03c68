// Stand-in for the host's API (Soneta.Place: payroll lists and payslips), written for this add-on; not the product.
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Place
{
    [Table("ListyPlac")]
    public class ListaPlac : Row
    {
        public string Numer { get; set; }
        public bool Zatwierdzona { get; set; }
        public bool Bufor { get; set; } = true;
        public YearMonth MiesiacZUS { get; set; }
        public override string ToString() => Numer;
    }

    [Table("Wyplaty")]
    public class Wyplata : Row
    {
        public string Numer { get; set; }
        public Pracownik Pracownik { get; set; }
        public ListaPlac ListaPlac { get; set; }
        public Date Data { get; set; }
        public override string ToString() => Numer;
    }
}
