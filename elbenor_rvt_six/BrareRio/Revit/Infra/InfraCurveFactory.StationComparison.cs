namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Comparisons of stations on an axis.
    /// </summary>
    public static partial class InfraCurveFactory
    {
        /// <summary>
        /// True when the two stations lie within the tolerance of each other.
        /// </summary>
        public static bool pointsAreClose(double station0, double station1, double tol)
        {
            return BrareRio.Utils.Math.isEqual(station0, station1, tol);
        }

        /// <summary>
        /// True for a station taken from a placement whose layout direction or local axes turn
        /// the section (hasPlacementDistortion of the placement).
        /// </summary>
        public static bool hasPlacementDistortion(CurveStation station)
        {
            return station.PlacamentRotation == true;
        }
    }
}
