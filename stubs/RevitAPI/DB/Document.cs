// Stand-in for the Revit API: a model or family document.
namespace Autodesk.Revit.DB
{
    public class Document
    {
        public bool IsFamilyDocument { get; set; }
    }
}
