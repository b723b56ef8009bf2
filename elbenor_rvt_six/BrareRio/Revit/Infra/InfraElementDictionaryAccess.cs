using System;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The bridge modelling data of one element (axes, components, systems, shop drawings):
    /// entries under a key, kept in an extensible-storage entity of the element. Changing it needs
    /// a started transaction.
    /// </summary>
    public class InfraElementDictionaryAccess : DictionaryAccessBase
    {
        private static readonly Guid s_schemaGuid = new Guid("6d0e3b58-91a4-4c2f-a7e6-5f8b1c0d2e97");

        public InfraElementDictionaryAccess(Element element)
            : base(element, s_schemaGuid, "BrareRioInfraDictionary")
        {
        }
    }
}
