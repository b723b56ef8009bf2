// Stand-in for the Revit API: the analytical model of a beam, brace or column.
namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModelStick : AnalyticalModel
    {
        internal Transform m_localCoordinateSystem = Transform.Identity;

        public Transform GetLocalCoordinateSystem() => m_localCoordinateSystem;
    }
}
