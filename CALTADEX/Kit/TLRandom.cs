/*
 * Wraps one shared Random: next gives values from 0 up to 1, which nextDouble and nextInt scale.
 */
using System;

namespace CALTADEX.Kit
{
    public static class TLRandom
    {
        public static readonly Random _rand = new Random();

        public static double next() => _rand.NextDouble();
        public static double nextDouble(double maxval) => next() * maxval;
        public static int nextInt(int max) => (int)(next() * max);
        
    }
}
