using System.Linq;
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

        /// <summary>
        /// The element with the unique id; null when the document has none.
        /// </summary>
        public static Element getElement(this Document doc, string uniqueId)
        {
            return new FilteredElementCollector(doc).FirstOrDefault(element => element.UniqueId == uniqueId);
        }
        /// <summary>
        /// Null when the document has no element with that id.
        /// </summary>
        public static Element getElement(this Document doc, ElementId id)
        {
            return getElement<Element>(doc, id);
        }

        /// <summary>
        /// The element the reference is to; null when the document has none.
        /// </summary>
        public static Element getElement(this Document doc, Reference reference)
        {
            return reference == null ? null : getElement(doc, reference.ElementId);
        }
    }
}
