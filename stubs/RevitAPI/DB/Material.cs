// Stand-in for the Revit API: a material of a document.
namespace Autodesk.Revit.DB
{
    public class Material : Element
    {
        private Material() { }

        public Color Color { get; set; }

        public static ElementId Create(Document document, string name) =>
            document.add(new Material { Name = name, m_categoryId = new ElementId(BuiltInCategory.OST_Materials) }).Id;
    }
}
