// Stand-in for the Revit API: a view, known here by its type and whether it is a template.
namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        public bool IsTemplate { get; set; }
    }
}
