/*
 * Shared numeric tolerances; Epsilon equals Tolerance (1E-04), and MaxTolerance is the tighter
 * 1E-08.
 */
namespace BrareRio.Revit.Infra
{
    internal static class Constants
    {
        public const double MaxTolerance = 1E-08;
        public const double Tolerance = 1E-04;
        public const double RadEpsilon = 1E-06;
        public const double Epsilon = Tolerance;
    }
}
