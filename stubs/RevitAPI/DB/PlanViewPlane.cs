// Stand-in for the Revit API: a plane of a plan view's range.
namespace Autodesk.Revit.DB
{
    public enum PlanViewPlane
    {
        TopClipPlane,
        CutPlane,
        BottomClipPlane,
        UnderlayBottom,
        ViewDepthPlane
    }
}
