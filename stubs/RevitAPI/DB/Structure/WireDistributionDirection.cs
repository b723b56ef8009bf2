// Stand-in for the Revit API: the direction of the wires of a fabric sheet.
namespace Autodesk.Revit.DB.Structure
{
    public enum WireDistributionDirection
    {
        Major = 0,
        Minor = 1
    }
}
