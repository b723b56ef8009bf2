// Stand-in for the Revit API: the analytical model of a structural element, a curve or a point.
namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModel : Element
    {
        internal Curve m_curve;
        internal XYZ m_point;
        private bool m_enabled = true;

        public Curve GetCurve() => m_curve;

        public bool IsSingleCurve() => m_curve != null;

        public bool IsSinglePoint() => m_curve == null && m_point != null;

        public XYZ GetPoint() => m_point;

        /// <summary>
        /// At the start of a curve model: X along the curve, Y horizontal, Z up from them; at the
        /// point of a point model: the model's axes.
        /// </summary>
        public Transform GetLocalCoordinateSystem()
        {
            if (m_curve == null)
                return Transform.CreateTranslation(m_point ?? XYZ.Zero);
            var x = m_curve.ComputeDerivatives(0, true).BasisX.Normalize();
            var y = XYZ.BasisZ.CrossProduct(x);
            y = y.IsZeroLength() ? XYZ.BasisY : y.Normalize();
            var res = Transform.CreateTranslation(m_curve.GetEndPoint(0));
            res.BasisX = x;
            res.BasisY = y;
            res.BasisZ = x.CrossProduct(y);
            return res;
        }

        public bool IsEnabled() => m_enabled;

        public void Enable(bool enable) => m_enabled = enable;
    }
}
