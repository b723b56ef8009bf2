using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Element queries on a document.
    /// </summary>
    public static class Filtering
    {
        /// <summary>
        /// The document's elements of the class that are in the category.
        /// </summary>
        public static ICollection<Element> getElementsOfClassAndCategory(Type type, BuiltInCategory category, Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(type).OfCategory(category).ToElements();
        }

        /// <summary>
        /// The elements that the view shows.
        /// </summary>
        public static ICollection<Element> getElementsInView(Document doc, View view)
        {
            return view.collectElements();
        }
    }
}
