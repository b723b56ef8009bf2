// Stand-in for the Revit API: passes the elements that pass any of its filters.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> m_filters;

        public LogicalOrFilter(IList<ElementFilter> filters) { m_filters = new List<ElementFilter>(filters); }

        public override bool PassesFilter(Element element) => m_filters.Any(f => f.PassesFilter(element));
    }
}
