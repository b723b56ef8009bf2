using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Typed access to the elements of a document.
    /// </summary>
    public static class DocumentHelper
    {
        /// <summary>
        /// Null when the document has no element of type T with that id.
        /// </summary>
        public static T getElement<T>(this Document doc, ElementId id) where T : Element
        {
            if (doc == null || id == null)
            {
                return null;
            }
            return doc.GetElement(id) as T;
        }
    }
}
