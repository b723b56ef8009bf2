// Stand-in for the Revit API: the definition of a shared parameter, known by its Guid.
using System;

namespace Autodesk.Revit.DB
{
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid) : base(name) { GUID = guid; }

        public Guid GUID { get; }
    }
}
