// Stand-in for the Revit API: the detail level geometry is read at.
namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel
    {
        Fine,
        Medium,
        Coarse
    }
}
