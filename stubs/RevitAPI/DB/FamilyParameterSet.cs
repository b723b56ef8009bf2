// Stand-in for the Revit API: the parameters of a family document.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Copies the parameters when made, so parameters added later are missing from it.
    /// </summary>
    public class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        private readonly List<FamilyParameter> m_parameters;

        internal FamilyParameterSet(IEnumerable<FamilyParameter> parameters) { m_parameters = new List<FamilyParameter>(parameters); }

        public int Size => m_parameters.Count;

        public bool IsEmpty => m_parameters.Count == 0;

        public IEnumerator<FamilyParameter> GetEnumerator() => m_parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
