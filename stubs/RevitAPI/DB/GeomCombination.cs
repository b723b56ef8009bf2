// Stand-in for the Revit API: a join of the geometry of several forms.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class GeomCombination : CombinableElement
    {
        private readonly List<CombinableElement> m_members = new List<CombinableElement>();

        internal GeomCombination() { }

        public CombinableElementArray AllMembers
        {
            get
            {
                var members = new CombinableElementArray();
                m_members.ForEach(members.Append);
                return members;
            }
        }
    }
}
