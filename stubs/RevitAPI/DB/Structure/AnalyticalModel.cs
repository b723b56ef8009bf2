// Stand-in for the Revit API: the analytical model of a structural element.
namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModel : Element
    {
        internal Curve m_curve;

        public Curve GetCurve() => m_curve;

        public bool IsSingleCurve() => m_curve != null;
    }
}
