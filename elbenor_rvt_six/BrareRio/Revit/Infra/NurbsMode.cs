/*
 * Int-backed spline mode flags; Bezier, Nurbs and Nurbx (5, 6, 7) reuse the low bits of Quadratic
 * and NaturalEnd, while 8 and above are separate option bits.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum NurbsMode : int
    {
        Bessel = 0,
        Quadratic = 1,
        NaturalEnd = 2,
        Bezier = 5,
        Nurbs = 6,
        Nurbx = 7,
        FreeKnotSequence = 8,
        NaturalSpline = 16,
        SkipDerivativeScaling = 64,
        SkipParameterScaling = 128
    }
}
