// Stand-in for the Revit API: a path divided along the curves of its references.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DividedPath : Element
    {
        private readonly List<Reference> m_references;

        private DividedPath(IEnumerable<Reference> references) { m_references = new List<Reference>(references); }

        public static DividedPath Create(Document document, IList<Reference> curveReferences) => document.add(new DividedPath(curveReferences));
    }
}
