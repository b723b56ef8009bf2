// Stand-in for the Revit API: a document as the user interface sees it, with its selection.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection();
        }

        public Document Document { get; }

        public Selection.Selection Selection { get; }
    }
}
