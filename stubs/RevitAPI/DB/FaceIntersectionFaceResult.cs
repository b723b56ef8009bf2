// Stand-in for the Revit API: whether two faces meet.
namespace Autodesk.Revit.DB
{
    public enum FaceIntersectionFaceResult
    {
        Intersecting,
        NonIntersecting,
        Failure
    }
}
