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

        /// <summary>The elements the view shows: those it owns and, except for a schedule, the
        /// model elements it does not hide.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            m_elements = document.elements.Where(e => e.OwnerViewId == viewId ||
                (!(view is ViewSchedule) && e.OwnerViewId == ElementId.InvalidElementId && !(e is View) && !(e is ElementType) &&
                 view != null && !view.IsElementHidden(e.Id) && !view.GetCategoryHidden(e.m_categoryId))).ToList();
        }

        private FilteredElementCollector where(Func<Element, bool> predicate)
        {
            m_elements = m_elements.Where(predicate).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) => where(filter.PassesFilter);

        /// <summary>Elements of the class or of a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type) => where(type.IsInstanceOfType);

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
