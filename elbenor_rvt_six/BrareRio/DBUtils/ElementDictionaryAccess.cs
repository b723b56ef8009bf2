using System;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The add-in's dictionary on an element: serializable values under a key, kept in an
    /// extensible-storage entity of the element. Changing it needs a started transaction.
    /// </summary>
    public class ElementDictionaryAccess : DictionaryAccessBase
    {
        private static readonly Guid s_schemaGuid = new Guid("9b2d5e71-4c3a-4f8e-b6d1-2a7c9e0f3b14");

        public ElementDictionaryAccess(Element element)
            : base(element, s_schemaGuid, "BrareRioElementDictionary")
        {
        }

        protected ElementDictionaryAccess(Element element, Guid schemaGuid, string schemaName)
            : base(element, schemaGuid, schemaName)
        {
        }
    }
}
