// Stand-in for the Revit API: a family loaded in a document, with its types (the symbols of the
// document that name it) and the family document it was loaded from.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        internal Document m_familyDocument;

        internal Family() { }

        public Category FamilyCategory
        {
            get => Category;
            set => m_categoryId = value.Id;
        }

        public ElementId FamilyCategoryId
        {
            get => m_categoryId;
            set => m_categoryId = value;
        }

        public bool IsInPlace => false;

        public FamilyPlacementType FamilyPlacementType { get; internal set; } = FamilyPlacementType.OneLevelBased;

        internal FamilySymbol addSymbol(string name) => Document.add(new FamilySymbol(this) { Name = name, m_categoryId = m_categoryId });

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }
}
