// Stand-in for the Revit API: what a bar handle is constrained to.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarConstraintType
    {
        FixedDistanceToHostFace = 0,
        ToCover = 1,
        ToOtherRebar = 2
    }
}
