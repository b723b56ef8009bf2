using brarerio.model.bridge;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A point of the vertical profile of an alignment: the intersection of two grades at a
    /// station and height, and the rounding between the grades there (a radius, or the secant
    /// lengths to both sides for an asymmetric curve).
    /// </summary>
    public class VtbRecord
    {
        public double Station { get; set; }
        public double Height { get; set; }
        public double Radius { get; set; }
        public VerticalCurveType CurveType { get; set; }
        public double SecantLeft { get; set; }
        public double SecantRight { get; set; }
    }
}
