/*
 * Orders work days by their Data for ArrayList.Sort. The worker then reverses the result to handle
 * the latest day first.
 */
using System;
using System.Collections;
using Soneta.Kalend;
using Soneta.Business;

namespace dorbenor.tools.Workers.ZamianaStref
{

    public class DzienPracyComparer : IComparer
    {
        public int Compare(Object x, Object y)
        {
            DzienPracy dzienPracyX = (DzienPracy)x;
            DzienPracy dzienPracyY = (DzienPracy)y;
            // CaseInsensitiveComparer changes only string comparison, so the two dates are
            // compared through the default ordering.
            return new CaseInsensitiveComparer().Compare(dzienPracyX.Data, dzienPracyY.Data);
        }
    }
}
