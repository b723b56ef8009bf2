// Stand-in for the Revit API: the kind of an arc-defined rebar shape.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarShapeDefinitionByArcType
    {
        Arc = 0,
        Spiral = 2
    }
}
