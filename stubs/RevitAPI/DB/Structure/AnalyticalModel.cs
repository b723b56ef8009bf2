// Stand-in for the Revit API: the analytical model of a structural element.
namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModel : Element
    {
        internal Curve m_curve;
        private bool m_enabled = true;

        public Curve GetCurve() => m_curve;

        public bool IsSingleCurve() => m_curve != null;

        public bool IsEnabled() => m_enabled;

        public void Enable(bool enable) => m_enabled = enable;
    }
}
