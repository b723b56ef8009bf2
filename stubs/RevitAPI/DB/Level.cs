// Stand-in for the Revit API: a level at an elevation.
namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        private Level() { }

        public double Elevation { get; set; }

        public Reference GetPlaneReference() => new Reference(this);

        public static Level Create(Document document, double elevation) =>
            document.add(new Level { Elevation = elevation, m_categoryId = new ElementId(BuiltInCategory.OST_Levels) });
    }
}
