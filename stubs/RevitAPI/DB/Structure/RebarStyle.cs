// Stand-in for the Revit API: the style of a bar: standard or stirrup/tie.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarStyle
    {
        Standard = 0,
        StirrupTie = 1
    }
}
