// Stand-in for the Revit API: the side a hook turns to, seen along the bar with its normal up.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarHookOrientation
    {
        Right = -1,
        Left = 1
    }
}
