// Stand-in for the Revit API: the length rounding of a fabric sheet.
namespace Autodesk.Revit.DB.Structure
{
    public class FabricRoundingManager : ReinforcementRoundingManager
    {
    }
}
