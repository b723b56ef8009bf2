// Stand-in for the Revit API: the chords of a truss.
namespace Autodesk.Revit.DB.Structure
{
    public enum TrussChordLocation
    {
        Top,
        Bottom
    }
}
