// Stand-in for the Revit API: where the rounding of reinforcement lengths comes from.
namespace Autodesk.Revit.DB.Structure
{
    public enum ReinforcementRoundingSource
    {
        NoRounding = 0,
        RebarType = 1
    }
}
