/*
 * A list of supporting points of a segmental Bezier function, with List's members.
 */
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    public class SupportingPoint_Vector : List<SegmentalBezierFunction.SupportingPoint>
    {
        /// <summary>
        /// Holds the given points in the sequence's order.
        /// </summary>
        public SupportingPoint_Vector(IEnumerable<SegmentalBezierFunction.SupportingPoint> points) : base(points)
        {
        }
    }
}
