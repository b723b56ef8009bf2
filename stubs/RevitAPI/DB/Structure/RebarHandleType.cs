// Stand-in for the Revit API: the kind of a handle of a bar.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarHandleType
    {
        Edge = 3,
        CustomHandle = 4
    }
}
