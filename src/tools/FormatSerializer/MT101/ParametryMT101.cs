using Soneta.Kasa;

namespace dorbenor.tools.FormatSerializer.MT101
{
   /// <summary>
   /// MT101 export options: Windows-1250 encoding and the .INT file extension.
   /// </summary>
   public class ParametryMT101 : ParametryEksportuPrzelewów
   {
      public ParametryMT101()
      {
         base.stronaKodowa = StronaKodowaEksportu.Windows1250;
         base.domyślneRozszerzenie = "INT";
      }
   }
}
