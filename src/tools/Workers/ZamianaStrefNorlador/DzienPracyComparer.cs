/*
 * Orders DzienPracy objects by Data for non-generic sorting; arguments of any other type make the
 * cast throw.
 */
using Soneta.Kalend;
using System.Collections;

namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class DzienPracyComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return (new CaseInsensitiveComparer()).Compare(((DzienPracy)x).Data, ((DzienPracy)y).Data);
        }
    }
}
