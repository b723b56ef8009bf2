using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Lets the user pick only elements of type T.
    /// </summary>
    public class ElementSelectionFilter<T> : ISelectionFilter where T : Element
    {
        public bool AllowElement(Element elem)
        {
            return elem is T;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
