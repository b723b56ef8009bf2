// Stand-in for the Revit API: a project or family document.
namespace Autodesk.Revit.DB
{
    public class Document
    {
        public bool IsFamilyDocument { get; set; }

        public string PathName { get; set; } = "";

        public View ActiveView { get; set; }
    }
}
