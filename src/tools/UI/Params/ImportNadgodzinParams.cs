/*
 * Worker parameters holding only the path of the file to import.
 */
using Soneta.Business;

namespace dorbenor.tools.UI.Params
{
    public class ImportNadgodzinParams : ContextBase
    {
        public ImportNadgodzinParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
    }
}
