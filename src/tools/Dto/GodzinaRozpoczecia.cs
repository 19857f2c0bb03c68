/*
 * Holds one employee's work start time for a date, read from a table row: column 0 is the
 * employee, 1 the date and 2 the start time, parsed from the cells' text.
 */
using System.Data;
using dorbenor.tools.Tools;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;

namespace dorbenor.tools.Dto;

public class GodzinaRozpoczecia : IParseHelper
{
    public GodzinaRozpoczecia(Session session, DataRow row)
    {
        Session = session;
        Pracownik = this.ParsePracownik(row[0].ToString());
        Data = Date.Parse(row[1].ToString());
        OdGodzinaPraca = this.ParseTime(row[2].ToString());
    }

    public Session Session { get; set; }
    public Pracownik Pracownik { get; set; }
    public Date Data { get; set; }
    public Time OdGodzinaPraca { get; set; }
}
