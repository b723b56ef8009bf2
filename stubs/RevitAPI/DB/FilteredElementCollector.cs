// Stand-in for the Revit API: a query over the elements a document holds; each filter narrows it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document document) { m_elements = document.elements.ToList(); }

        private FilteredElementCollector where(Func<Element, bool> predicate)
        {
            m_elements = m_elements.Where(predicate).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) => where(filter.PassesFilter);

        /// <summary>Elements of the class or of a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector WhereElementIsElementType() => where(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => where(e => !(e is ElementType));

        public IList<Element> ToElements() => m_elements.ToList();

        public ICollection<ElementId> ToElementIds() => m_elements.Select(e => e.Id).ToList();

        public Element FirstElement() => m_elements.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() => m_elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
