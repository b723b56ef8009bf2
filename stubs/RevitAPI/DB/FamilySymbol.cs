// Stand-in for the Revit API: a type of a family.
using System.Linq;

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

        /// <summary>A new instance of this type takes the instance parameters of its family, with the
        /// values that the family type of this name gives them.</summary>
        internal FamilyInstance withInstanceParameters(FamilyInstance instance)
        {
            var manager = Family.m_familyDocument?.FamilyManager;
            if (manager == null)
                return instance;
            var type = manager.Types.FirstOrDefault(t => t.Name == Name);
            foreach (var parameter in manager.GetParameters())
            {
                if (!parameter.IsInstance)
                    continue;
                var added = instance.addParameter(parameter.Definition, parameter.StorageType);
                if (type != null && type.m_values.TryGetValue(parameter, out var value))
                    added.setValue(value);
            }
            return instance;
        }
    }
}
