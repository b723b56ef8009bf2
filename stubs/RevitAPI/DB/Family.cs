// Stand-in for the Revit API: a family loaded in a document, with its types (symbols).
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        internal readonly List<ElementId> m_symbolIds = new List<ElementId>();

        internal Family() { }

        internal FamilySymbol addSymbol(string name)
        {
            var symbol = Document.add(new FamilySymbol(this) { Name = name, m_categoryId = m_categoryId });
            m_symbolIds.Add(symbol.Id);
            return symbol;
        }

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(m_symbolIds);
    }
}
