/*
 * Represents a 2D affine map by two basis vectors and an origin. The factories build rotation,
 * translation and scale maps, multiply composes two maps, and inverse undoes one.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Affine map of the UV plane: a point (u, v) goes to Origin + u * BasisU + v * BasisV.
    /// </summary>
    public class XformUV
    {
        private readonly UV m_basisU;
        private readonly UV m_basisV;
        private readonly UV m_origin;

        public XformUV(UV basisU, UV basisV, UV origin)
        {
            m_basisU = basisU;
            m_basisV = basisV;
            m_origin = origin;
        }

        public UV apply(UV pt)
        {
            return m_origin + m_basisU * pt.U + m_basisV * pt.V;
        }

        public XformUV inverse()
        {
            // The determinant of the 2x2 basis matrix, with the basis vectors as its columns; iu
            // and iv are the columns of the inverse matrix.
            var det = m_basisU.U * m_basisV.V - m_basisV.U * m_basisU.V;
            var iu = new UV(m_basisV.V / det, -m_basisU.V / det);
            var iv = new UV(-m_basisV.U / det, m_basisU.U / det);
            var inv = new XformUV(iu, iv, new UV(0, 0));
            // The new origin is minus the inverse linear part applied to the old origin. For
            // translation((3, 4)), det is 1, o is (3, 4) and the origin becomes (-3, -4).
            var o = inv.apply(m_origin);
            return new XformUV(iu, iv, new UV(-o.U, -o.V));
        }
        public static XformUV rotation(double angle)
        {
            // The angle is in radians and turns counter-clockwise: the U axis goes to (cos, sin).
            return new XformUV(new UV(System.Math.Cos(angle), System.Math.Sin(angle)), new UV(-System.Math.Sin(angle), System.Math.Cos(angle)), new UV(0, 0));
        }

        public static XformUV translation(UV offset)
        {
            return new XformUV(new UV(1, 0), new UV(0, 1), offset);
        }

        public static XformUV scale(double su, double sv)
        {
            return new XformUV(new UV(su, 0), new UV(0, sv), new UV(0, 0));
        }

        /// <summary>
        /// This map after other: other is applied first.
        /// </summary>
        public XformUV multiply(XformUV other)
        {
            // The composite's origin and basis are the images of other's origin and of its origin
            // plus each basis vector. For translation((1, 0)).multiply(scale(2, 2)), o = (1, 0)
            // and u = (2, 0), so (1, 1) maps to (3, 2).
            var o = apply(other.m_origin);
            var u = apply(other.m_origin + other.m_basisU) - o;
            var v = apply(other.m_origin + other.m_basisV) - o;
            return new XformUV(u, v, o);
        }
        public List<UV> apply(IEnumerable<UV> pts)
        {
            return pts.Select(apply).ToList();
        }
    }
}
