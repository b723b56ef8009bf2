// Stand-in for the Revit API: an element of a document.
namespace Autodesk.Revit.DB
{
    public class Element
    {
        public Document Document { get; set; }
    }
}
