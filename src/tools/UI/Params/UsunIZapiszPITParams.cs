/*
 * Parameters for UsunIZapiszPIT: a password, the declaration type (PIT11 or IMIR) whose
 * attachments are handled, a date and a path.
 */
using dorbenor.tools.UI.Enums;
using Soneta.Business;
using Soneta.Types;

namespace dorbenor.tools.UI.Params
{
    public class UsunIZapiszPITParams : ContextBase
    {
        public UsunIZapiszPITParams(Context context) : base(context)
        {
        }

        public string Haslo { get; set; }
        public TypDeklaracjiDoUsuniecia TypDeklaracjiDoUsuniecia { get; set; }
        public Date Date { get; set; }
        public string Sciezka { get; set; }
    }
}
