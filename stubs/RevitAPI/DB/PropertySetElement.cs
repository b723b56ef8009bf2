// Stand-in for the Revit API: the element holding a structural asset.
namespace Autodesk.Revit.DB
{
    public class PropertySetElement : Element
    {
        private StructuralAsset m_asset;

        private PropertySetElement() { }

        public StructuralAsset GetStructuralAsset() => m_asset;

        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset) =>
            document.add(new PropertySetElement { m_asset = structuralAsset, Name = structuralAsset.Name });
    }
}
