// Stand-in for the Revit API: a material of a document.
namespace Autodesk.Revit.DB
{
    public class Material : Element
    {
        private Material() { }

        public Color Color { get; set; }

        public Color SurfaceForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public Color SurfaceBackgroundPatternColor { get; set; } = new Color(0, 0, 0);

        public ElementId SurfaceForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public ElementId SurfaceBackgroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color CutForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public Color CutBackgroundPatternColor { get; set; } = new Color(0, 0, 0);

        public ElementId CutForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public ElementId CutBackgroundPatternId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The property set element holding the material's structural asset.</summary>
        public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// This stub accepts any name, including one already in use; Revit's Material.Create throws
        /// an ArgumentException when the name is not unique.
        /// </summary>
        public static ElementId Create(Document document, string name) =>
            document.add(new Material { Name = name, m_categoryId = new ElementId(BuiltInCategory.OST_Materials) }).Id;
    }
}
