// Stand-in for the Revit API: where a layout's items are justified along a path.
namespace Autodesk.Revit.DB
{
    public enum SpacingRuleJustification
    {
        Uniform,
        Beginning,
        Center,
        End,
        Bounds,
        Left,
        Right
    }
}
