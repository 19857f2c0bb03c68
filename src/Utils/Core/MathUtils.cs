/*
 * Limits val to the range min..max by checking min first, so with min 5 and max 3 a val of 4 gives
 * 5.
 */
using System;

namespace DorbeNor.Utils.Core
{
    public static class MathUtils
    {
        public static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
                return min;

            if (val.CompareTo(max) > 0)
                return max;

            return val;
        }
    }
}
