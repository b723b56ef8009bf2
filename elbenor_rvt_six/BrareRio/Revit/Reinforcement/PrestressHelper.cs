using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Marks bar types as prestressing tendons: a bar is a tendon when its bar type is marked, so
    /// marking a bar marks its type. The mark is a flag in the type's dictionary; setting it needs
    /// a started transaction.
    /// </summary>
    public static class PrestressHelper
    {
        private const string c_tendonKey = "BrareRio_Tendon";

        /// <summary>
        /// True when the document can take tendon marks now, that is while a transaction is
        /// started.
        /// </summary>
        public static bool createTendonParameter(Document doc)
        {
            return doc.IsModifiable;
        }

        public static bool isTendon(this Element elem)
        {
            bool isTendon;
            return new ElementDictionaryAccess(typeOf(elem)).deserializeFromDictionary(c_tendonKey, out isTendon) && isTendon;
        }

        public static bool markAsTendon(this Element elem)
        {
            return mark(elem, true);
        }

        public static bool markAsRebar(Element elem)
        {
            return mark(elem, false);
        }

        private static bool mark(Element elem, bool isTendon)
        {
            if (elem == null || !elem.Document.IsModifiable)
            {
                return false;
            }
            new ElementDictionaryAccess(typeOf(elem)).serializeToDictionary(c_tendonKey, isTendon);
            return true;
        }

        /// <summary>The bar type of a bar; any other element is its own.</summary>
        private static Element typeOf(Element elem)
        {
            return elem is Rebar bar ? elem.Document.GetElement(bar.GetTypeId()) : elem;
        }
    }
}
