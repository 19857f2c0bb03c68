/*
 * Plain holder of a date, feature name, employee code and value.
 */
using Soneta.Types;

namespace dorbenor.tools.Dto;

public class Struktura
{
    public Date Data { get; set; }
    public string NazwaCechy { get; set; }
    public string KodPracownika { get; set; }
    public string Wartosc { get; set; }
}
