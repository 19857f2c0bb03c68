/*
 * Worker parameters: file path, target organisational structure, element definition, and a flag to
 * clear before the update.
 */
using Soneta.Business;
using Soneta.Core;

namespace dorbenor.tools.UI.Params
{
    public class ImportStrukturParams : ContextBase
    {
        public ImportStrukturParams(Context context) : base(context)
        {
        }

        public string Plik { get; set; }
        public StrukturaOrganizacyjna Struktura { get; set; }
        public DefinicjaElementuStrukturyOrganizacyjnej Definicja { get; set; }
        public bool WyczyscPrzedAktualizacja { get; set; }
    }
}
