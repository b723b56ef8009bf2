// Stand-in for the Revit API: the parameters of an element.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> m_parameters;

        internal ParameterSet(IEnumerable<Parameter> parameters) { m_parameters = new List<Parameter>(parameters); }

        public int Size => m_parameters.Count;

        public bool IsEmpty => m_parameters.Count == 0;

        public IEnumerator<Parameter> GetEnumerator() => m_parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
