namespace BrareRio.Geometry
{
    /// <summary>
    /// A control point of a NURBS curve (first) with its weight (second).
    /// </summary>
    public class ControlPoint
    {
        /// <summary>
        /// The number of doubles a control point takes in the data of NurbsCurve3d.create.
        /// </summary>
        public enum Type
        {
            ePoint3d = 3,
            eWeightedPoint3d = 4
        }

        public ControlPoint(Point3d pt, double weight)
        {
            first = pt;
            second = weight;
        }

        public Point3d first { get; }
        public double second { get; }
    }
}
