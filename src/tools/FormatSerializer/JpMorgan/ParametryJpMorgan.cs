/*
 * Export parameters for the transfer-file serializer: Windows-1250 code page and txt default
 * extension.
 */
using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.JpMorgan;
public class ParametryJpMorgan : ParametryEksportuPrzelewów
{
    public ParametryJpMorgan()
    {
        stronaKodowa = StronaKodowaEksportu.Windows1250;
        domyślneRozszerzenie = "txt";
    }
}
