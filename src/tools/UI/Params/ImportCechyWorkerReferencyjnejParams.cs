/*
 * Parameters for ImportCechyReferencyjnejWorker: file path, the kind of dated employee feature
 * (TypCechy) and a chosen organisational structure.
 */
using dorbenor.tools.UI.Enums;
using Soneta.Business;
using Soneta.Core;

namespace dorbenor.tools.UI.Params
{
    public class ImportCechyWorkerReferencyjnejParams : ContextBase
    {
        public ImportCechyWorkerReferencyjnejParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
        public TypCechy TypCechy { get; set; }
        public StrukturaOrganizacyjna JakaStruktura { get; set; }
    }
}
