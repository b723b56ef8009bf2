using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Opens loaded families for editing and loads families, from a file or an open family
    /// document, into a project or family document.
    /// </summary>
    public class FamilyDocumentManager
    {
        /// <summary>
        /// The family document of a family loaded in the document; null for no family.
        /// </summary>
        public Document editFamily(Document document, Family family)
        {
            if (document == null || family == null)
                return null;
            return document.EditFamily(family);
        }

        /// <summary>
        /// Loads the family file into the target document; null when it could not be loaded.
        /// </summary>
        public Family loadIntoDocument(Document target, string path)
        {
            Family family;
            return target.LoadFamily(path, out family) ? family : null;
        }

        /// <summary>
        /// Loads the open family document into the target document, replacing a family of the
        /// same name; null when it could not be loaded.
        /// </summary>
        public Family loadIntoDocument(Document target, Document familyDocument)
        {
            if (target == null || familyDocument == null)
                return null;
            return familyDocument.LoadFamily(target);
        }

        public Family loadFamily(Document target, Document familyDocument)
        {
            return loadIntoDocument(target, familyDocument);
        }
    }
}
