/*
 * Worker parameters bound to the context; Plik holds the file path.
 */
using Soneta.Business;

namespace dorbenor.tools.UI.Params
{
    public class ImportStrefParams : ContextBase
    {
        public ImportStrefParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
    }
}
