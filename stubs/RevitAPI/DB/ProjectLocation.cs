// Stand-in for the Revit API: the place of a project in shared coordinates; here at the origin.
namespace Autodesk.Revit.DB
{
    public class ProjectLocation : Element
    {
        internal ProjectLocation() { }

        public Transform GetTotalTransform() => Transform.Identity;
    }
}
