// Stand-in for the Revit API: the type of an area reinforcement.
namespace Autodesk.Revit.DB.Structure
{
    public class AreaReinforcementType : ElementType
    {
    }
}
