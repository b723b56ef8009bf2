// Stand-in for the Revit API: a coupler joining two bars.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarCoupler : Element
    {
    }
}
