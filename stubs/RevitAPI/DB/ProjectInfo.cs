// Stand-in for the Revit API: the element holding a project's information.
namespace Autodesk.Revit.DB
{
    public class ProjectInfo : Element
    {
    }
}
