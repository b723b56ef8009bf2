// Stand-in for the Revit API: the elements of a document, narrowed by the filters applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document document) { m_elements = document.elements; }

        /// <summary>Keeps the elements of the type or a type derived from it.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            m_elements = m_elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => m_elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
