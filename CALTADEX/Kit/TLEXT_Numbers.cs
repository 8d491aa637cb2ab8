/*
 * Limits int, long and double values to 0 through 1 using Min then Max, so whole numbers come out
 * as 0 or 1 only.
 */
using System;
using System.Linq;

namespace CALTADEX.Kit
{
    public static class TLEXT_Numbers
    {
        /// <summary>
        /// clamps value into the range 0->1
        /// </summary>
        public static int clamp01(this int x) => Math.Max(0, Math.Min(1, x));
        public static long clamp01(this long x) => Math.Max(0, Math.Min(1, x));
        public static double clamp01(this double x) => Math.Max(0, Math.Min(1, x));
    }
}
