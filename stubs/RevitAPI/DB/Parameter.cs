// Stand-in for the Revit API: a shared parameter of an element, holding the text it is set to.
using System;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        private string m_value;

        internal Parameter(Guid guid) { GUID = guid; }

        public Guid GUID { get; }

        /// <summary>Null while the parameter is not set.</summary>
        public string AsString() => m_value;

        public bool Set(string value)
        {
            m_value = value;
            return true;
        }
    }
}
