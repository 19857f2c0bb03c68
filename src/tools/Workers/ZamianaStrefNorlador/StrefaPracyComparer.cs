/*
 * Orders StrefaPracy objects by their start time OdGodziny for non-generic sorting; arguments of
 * another type make the cast throw.
 */
using Soneta.Kalend;
using System.Collections;

namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class StrefaPracyComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return (new CaseInsensitiveComparer()).Compare(((StrefaPracy)x).OdGodziny, ((StrefaPracy)y).OdGodziny);
        }
    }
}
