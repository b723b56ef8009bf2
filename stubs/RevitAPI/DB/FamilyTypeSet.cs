// Stand-in for the Revit API: the types of a family document.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Copies the types when made, so types added later are missing from it.
    /// </summary>
    public class FamilyTypeSet : IEnumerable<FamilyType>
    {
        private readonly List<FamilyType> m_types;

        internal FamilyTypeSet(IEnumerable<FamilyType> types) { m_types = new List<FamilyType>(types); }

        public int Size => m_types.Count;

        public bool IsEmpty => m_types.Count == 0;

        public IEnumerator<FamilyType> GetEnumerator() => m_types.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
