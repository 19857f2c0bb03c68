/*
 * Worker parameters bound to the context; Plik holds the file path.
 */
using Soneta.Business;

namespace dorbenor.tools.UI.Params
{
    public class PasekWyplatParams : ContextBase
    {
        public PasekWyplatParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
    }
}
