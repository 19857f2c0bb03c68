/*
 * Orders work zones by OdGodziny for ArrayList.Sort. The worker reverses the sorted list so that
 * the zones starting latest are handled first.
 */
using System;
using System.Collections;
using Soneta.Kalend;
using Soneta.Business;

namespace dorbenor.tools.Workers.ZamianaStref
{
    public class StrefaPracyComparer : IComparer
    {
        public int Compare(Object x, Object y)
        {
            StrefaPracy StrefaPracyX = (StrefaPracy)x;
            StrefaPracy StrefaPracyY = (StrefaPracy)y;
            return new CaseInsensitiveComparer().Compare(StrefaPracyX.OdGodziny, StrefaPracyY.OdGodziny);
        }
    }

}
