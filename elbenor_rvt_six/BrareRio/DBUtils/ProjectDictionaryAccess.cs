using System;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The add-in's dictionary of a project: entries under a key, kept in an extensible-storage
    /// entity on the project information element. Changing it needs a started transaction.
    /// </summary>
    public class ProjectDictionaryAccess : DictionaryAccessBase
    {
        private static readonly Guid s_schemaGuid = new Guid("3f6c2a1e-8b47-4d5a-9e0c-7a1b2c3d4e51");

        public ProjectDictionaryAccess(Document document)
            : base(document.ProjectInformation, s_schemaGuid, "BrareRioProjectDictionary")
        {
        }
    }
}
