/*
 * Compares two doubles by passing them with a fixed 0.0001 tolerance to isEqual.
 */
using System;

namespace BrareRio.Infrastructure
{
    public static class Utils
    {
        public static bool TestEqual(double a, double b)
        {
            return BrareRio.Utils.Math.isEqual(a, b, 0.0001);
        }
    }
}
