// Stand-in for the Revit API: passes the elements of a class or of a class derived from it.
using System;

namespace Autodesk.Revit.DB
{
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type m_type;

        public ElementClassFilter(Type type) { m_type = type; }

        public override bool PassesFilter(Element element) => m_type.IsInstanceOfType(element);
    }
}
