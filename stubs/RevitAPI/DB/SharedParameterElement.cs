// Stand-in for the Revit API: the element of a shared parameter defined in a document.
using System;

namespace Autodesk.Revit.DB
{
    public class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(ExternalDefinition definition) : base(definition) { }

        public Guid GuidValue => ((ExternalDefinition)GetDefinition()).GUID;
    }
}
