// Stand-in for the Revit API: how the bars of a rebar set are laid out.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarLayoutRule
    {
        Single = 0,
        FixedNumber = 1,
        MaximumSpacing = 2,
        NumberWithSpacing = 3,
        MinimumClearSpacing = 4
    }
}
