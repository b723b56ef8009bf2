// Stand-in for the Revit API: a region filled with a pattern in a view, bounded by curve loops.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FilledRegion : Element
    {
        private FilledRegion() { }

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries) =>
            document.add(new FilledRegion
            {
                m_typeId = typeId,
                OwnerViewId = viewId,
                m_categoryId = new ElementId(BuiltInCategory.OST_FilledRegion)
            });
    }
}
