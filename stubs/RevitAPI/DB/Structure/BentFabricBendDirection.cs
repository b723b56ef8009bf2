// Stand-in for the Revit API: the direction a bent fabric sheet is bent in.
namespace Autodesk.Revit.DB.Structure
{
    public enum BentFabricBendDirection
    {
        Major = 0,
        Minor = 1
    }
}
