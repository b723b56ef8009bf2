// Stand-in for the Revit API: the definition of a rebar shape.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarShapeDefinition
    {
    }
}
