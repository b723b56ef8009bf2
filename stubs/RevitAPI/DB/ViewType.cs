// Stand-in for the Revit API: the kind of a view.
namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined,
        FloorPlan,
        EngineeringPlan,
        CeilingPlan,
        Elevation,
        Section,
        Detail,
        ThreeD,
        DraftingView,
        Schedule,
        ProjectBrowser
    }
}
