// Stand-in for the Revit API: a wall, known here by its type only.
namespace Autodesk.Revit.DB
{
    public class Wall : Element
    {
        internal Wall() { }
    }
}
