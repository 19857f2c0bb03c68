/*
 * Supplies two IComparer implementations for ArrayList.Sort: one orders DzienPracy rows by Data,
 * the other orders StrefaPracy rows by OdGodziny, and each comparison goes through a new
 * CaseInsensitiveComparer.
 */
using System.Collections;
using Soneta.Kalend;

namespace dorbenor.tools.Workers.ZamianaNadgodzinEvnevio
{
    public class DzienPracyComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            return new CaseInsensitiveComparer().Compare(((DzienPracy)x).Data, ((DzienPracy)y).Data);
        }
    }

    public class StrefaPracyComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            return new CaseInsensitiveComparer().Compare(((StrefaPracy)x).OdGodziny, ((StrefaPracy)y).OdGodziny);
        }
    }
}
