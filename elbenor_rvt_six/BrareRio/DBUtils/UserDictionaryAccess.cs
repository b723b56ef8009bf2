using System;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The user's settings kept with a document: the add-in's dictionary on its project
    /// information, apart from the element dictionaries. Changing it needs a started transaction.
    /// </summary>
    public class UserDictionaryAccess : ElementDictionaryAccess
    {
        private static readonly Guid s_schemaGuid = new Guid("c4e81f0a-6d2b-4a97-8f35-1e0b7d9a2c66");

        public UserDictionaryAccess(Document document)
            : base(document.ProjectInformation, s_schemaGuid, "BrareRioUserDictionary")
        {
        }
    }
}
