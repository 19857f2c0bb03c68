/*
 * Export parameters that select the ISO885970_1996 code page and INT as the default file
 * extension.
 */
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.MT103
{
    public class ParametryMT103Custom : ParametryEksportuPrzelewów
    {
        public ParametryMT103Custom()
        {
            this.stronaKodowa = ParametryEksportuPrzelewów.StronaKodowaEksportu.ISO885970_1996;
            this.domyślneRozszerzenie = "INT";
        }
    }
}
