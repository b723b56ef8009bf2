// Stand-in for the Revit API: a type of a family.
namespace Autodesk.Revit.DB
{
    public class FamilySymbol : ElementType
    {
        private FamilySymbol() { }

        internal FamilySymbol(Family family) { Family = family; }

        public Family Family { get; private set; }

        public override string FamilyName => Family.Name;

        /// <summary>Null: no preview is drawn here.</summary>
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size imageSize) => null;

        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;

        internal override void copyTypeData(ElementType copy)
        {
            var symbol = (FamilySymbol)copy;
            symbol.Family = Family;
            symbol.m_categoryId = m_categoryId;
            foreach (var parameter in Parameters)
                if (parameter.HasValue)
                    symbol.setValue(parameter.Definition, parameter.StorageType, parameter.value);
        }
    }
}
