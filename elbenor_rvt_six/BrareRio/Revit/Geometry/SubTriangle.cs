using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A triangle of a mesh, given by three indices into the mesh's points, with the plane it lies
    /// in once initSubTriangle has run.
    /// </summary>
    public class SubTriangle
    {
        private readonly List<XYZ> m_points;

        public SubTriangle(ReadOnlyCollection<XYZ> pts, int idx0, int idx1, int idx2)
        {
            m_points = new List<XYZ>() { pts[idx0], pts[idx1], pts[idx2] };
        }

        /// <summary>
        /// False for a triangle without area.
        /// </summary>
        public bool IsValid
        {
            get { return !(m_points[1] - m_points[0]).CrossProduct(m_points[2] - m_points[0]).IsZeroLength(); }
        }

        public Plane Plane { get; private set; }

        /// <summary>
        /// The plane has its origin at the first corner and its X axis towards the second.
        /// </summary>
        public void initSubTriangle()
        {
            var x = (m_points[1] - m_points[0]).Normalize();
            var normal = x.CrossProduct(m_points[2] - m_points[0]).Normalize();
            Plane = Plane.CreateByOriginAndBasis(m_points[0], x, normal.CrossProduct(x));
        }

        public BoundingBoxUV getLocalBoundingBox()
        {
            var uvs = m_points.Select(p => new UV((p - Plane.Origin).DotProduct(Plane.XVec), (p - Plane.Origin).DotProduct(Plane.YVec))).ToList();
            return new BoundingBoxUV(uvs.Min(p => p.U), uvs.Min(p => p.V), uvs.Max(p => p.U), uvs.Max(p => p.V));
        }

        public List<Curve> getBoundary()
        {
            return new List<Curve>()
            {
                Line.CreateBound(m_points[0], m_points[1]),
                Line.CreateBound(m_points[1], m_points[2]),
                Line.CreateBound(m_points[2], m_points[0])
            };
        }
    }
}
