/*
 * Worker parameters bound to the context: file path, the NaDzien date, integer Rodzaj and
 * Przyczyna text.
 */
using Soneta.Business;
using Soneta.Types;

namespace dorbenor.tools.UI.Params
{
    public class WydrukSwiadectwParams : ContextBase
    {
        public WydrukSwiadectwParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
        public Date NaDzien { get; set; }
        public int Rodzaj { get; set; }
        public string Przyczyna { get; set; }
    }
}
