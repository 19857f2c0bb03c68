/*
 * Worker parameters bound to the context with a single file path.
 */
using Soneta.Business;

namespace dorbenor.tools.UI.Params
{
    public class PlikParams : ContextBase
    {
        public PlikParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
    }
}
