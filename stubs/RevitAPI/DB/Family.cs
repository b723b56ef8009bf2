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

        /// <summary>A symbol of a structural truss family is a truss type.</summary>
        internal FamilySymbol addSymbol(string name)
        {
            var symbol = m_categoryId.IntegerValue == (int)BuiltInCategory.OST_StructuralTruss ? new Structure.TrussType(this) : new FamilySymbol(this);
            symbol.Name = name;
            symbol.m_categoryId = m_categoryId;
            return Document.add(symbol);
        }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }
}
