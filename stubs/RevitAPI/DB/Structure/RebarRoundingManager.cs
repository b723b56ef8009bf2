// Stand-in for the Revit API: the length rounding of a rebar.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarRoundingManager : ReinforcementRoundingManager
    {
    }
}
