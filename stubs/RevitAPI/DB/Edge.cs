// Stand-in for the Revit API: an edge of a face, held as a curve running along the face's loop; in
// a solid it knows the face on its other side.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Edge : GeometryObject
    {
        private readonly Curve m_curve;
        private readonly Face m_face;

        internal Edge(Curve curve, Face face)
        {
            m_curve = curve;
            m_face = face;
        }

        /// <summary>The face on the other side, set by the solid; null on an open border.</summary>
        internal Face m_otherFace;

        public Reference Reference { get; internal set; }

        public Curve AsCurve() => m_curve;

        public Curve AsCurveFollowingFace(Face face) => face == m_face ? m_curve : m_curve.CreateReversed();

        /// <summary>The derivatives at a normalized parameter of the edge.</summary>
        public Transform ComputeDerivatives(double parameter) => m_curve.ComputeDerivatives(parameter, true);

        /// <summary>0: the face the edge was made with; 1: the face on its other side.</summary>
        public Face GetFace(int index) => index == 0 ? m_face : m_otherFace;

        /// <summary>The face's parameters of the point at a normalized parameter of the edge.</summary>
        public UV EvaluateOnFace(double param, Face face) => face.Project(m_curve.Evaluate(param, true))?.UVPoint;

        public IList<XYZ> Tessellate() => m_curve.Tessellate();

        /// <summary>Null for an edge of no element.</summary>
        public Reference GetEndPointReference(int index) => Reference?.endPoint(index);
    }
}
