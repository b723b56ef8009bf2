// Stand-in for the Revit API: the kind of the loops of an analytical surface.
namespace Autodesk.Revit.DB.Structure
{
    public enum AnalyticalLoopType
    {
        External = 0,
        FaceInterior = 1
    }
}
