/*
 * Export parameters that select the ISO885970_1996 code page and PLA as the default file
 * extension.
 */
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.Pekao
{
    public class ParametryPekaoBiznes : ParametryEksportuPrzelewów
    {
        public ParametryPekaoBiznes()
        {
            this.stronaKodowa = ParametryEksportuPrzelewów.StronaKodowaEksportu.ISO885970_1996;
            this.domyślneRozszerzenie = "PLA";
        }
    }
}
