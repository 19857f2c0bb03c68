/*
 * Builds one employee's daily norm from a table row. Columns 0 to 8 hold, in order, the employee,
 * date, day definition, work start and duration, two break flags, break start and break duration.
 * Each cell is turned into text, and every cell except the date is parsed by the IParseHelper
 * extension methods; the date uses Date.Parse.
 */
using System.Data;
using dorbenor.tools.Tools;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.tools.Dto;

public class NormaPracownika : IParseHelper
{
    public NormaPracownika(Session session, DataRow row)
    {
        Session = session;
        Pracownik = this.ParsePracownik(row[0].ToString());
        Data = Date.Parse(row[1].ToString());
        Definicja = this.ParseDefinicja(row[2].ToString());
        OdGodzinaPraca = this.ParseTime(row[3].ToString());
        CzasPraca = this.ParseTime(row[4].ToString());
        Przerwa = this.ParseBool(row[5].ToString());
        PrzerwaPolowaDnia = this.ParseBool(row[6].ToString());
        OdGodzinaPrzerwa = this.ParseTime(row[7].ToString());
        CzasPrzerwa = this.ParseTime(row[8].ToString());
    }

    public Session Session { get; set; }
    public Pracownik Pracownik { get; set; }
    public Date Data { get; set; }
    public DefinicjaDnia Definicja { get; set; }
    public Time OdGodzinaPraca { get; set; }
    public Time CzasPraca { get; set; }
    public bool Przerwa { get; set; }
    public bool PrzerwaPolowaDnia { get; set; }
    public Time OdGodzinaPrzerwa { get; set; }
    public Time CzasPrzerwa { get; set; }
}
