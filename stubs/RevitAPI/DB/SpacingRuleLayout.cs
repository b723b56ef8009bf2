// Stand-in for the Revit API: how items are laid out along a path.
namespace Autodesk.Revit.DB
{
    public enum SpacingRuleLayout
    {
        None,
        Fixed,
        FixedNumber,
        FixedDistance,
        MaximumSpacing,
        MinimumSpacing,
        MinimumClearSpacing,
        NumberWithSpacing,
        NumberEqualSpaces,
        Perimeter
    }
}
