using System;
using System.Collections.Generic;

namespace com.galrarex
{
    public static class FlagsUtil
    {
        // Each single-bit value of the enum that is set in the mask, in value order.
        public static IEnumerable<T> EnumerateSetFlagsInMask<T>(T mask) where T : struct, Enum
        {
            long bits = Convert.ToInt64(mask);
            var seen = new HashSet<long>();
            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                long v = Convert.ToInt64(flag);
                if (v != 0 && (v & (v - 1)) == 0 && (bits & v) == v && seen.Add(v))
                    yield return flag;
            }
        }
    }
}
