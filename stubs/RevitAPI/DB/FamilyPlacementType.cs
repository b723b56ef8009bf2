// Stand-in for the Revit API: how instances of a family are placed.
namespace Autodesk.Revit.DB
{
    public enum FamilyPlacementType
    {
        OneLevelBased,
        OneLevelBasedHosted,
        TwoLevelsBased,
        ViewBased,
        WorkPlaneBased,
        CurveBased,
        CurveBasedDetail,
        CurveDrivenStructural,
        Adaptive,
        Invalid
    }
}
