using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Utils
{
    /// <summary>
    /// Finds the views and view family types of a document.
    /// </summary>
    public static class ViewHelper
    {
        /// <summary>
        /// The first view of the type that is no template; null when the document has none.
        /// </summary>
        public static T getFirstView<T>(this Document doc) where T : View
        {
            return new FilteredElementCollector(doc).OfType<T>().FirstOrDefault(view => !view.IsTemplate);
        }

        /// <summary>
        /// The first view family type of each view family the document holds.
        /// </summary>
        public static Dictionary<ViewFamily, ViewFamilyType> getViewFamilyTypes(this Document doc)
        {
            var types = new Dictionary<ViewFamily, ViewFamilyType>();
            foreach (var type in new FilteredElementCollector(doc).OfType<ViewFamilyType>())
            {
                if (!types.ContainsKey(type.ViewFamily))
                    types[type.ViewFamily] = type;
            }
            return types;
        }
    }
}
