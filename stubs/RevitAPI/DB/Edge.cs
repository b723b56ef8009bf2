// Stand-in for the Revit API: an edge of a face, held as a curve running along the face's loop.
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

        public Reference Reference { get; internal set; }

        public Curve AsCurve() => m_curve;

        public Curve AsCurveFollowingFace(Face face) => face == m_face ? m_curve : m_curve.CreateReversed();

        /// <summary>The derivatives at a normalized parameter of the edge.</summary>
        public Transform ComputeDerivatives(double parameter) => m_curve.ComputeDerivatives(parameter, true);
    }
}
