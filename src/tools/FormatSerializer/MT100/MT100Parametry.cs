/*
 * Export parameters for the MT100 serializer: IBM437 code page and PLA default extension.
 */
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.MT100;

public class MT100Parametry : ParametryEksportuPrzelewów
{
    public MT100Parametry()
    {
        stronaKodowa = StronaKodowaEksportu.IBM437;
        domyślneRozszerzenie = "PLA";
    }
}
