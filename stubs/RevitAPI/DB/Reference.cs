// Stand-in for the Revit API: a reference to a geometry object of an element.
namespace Autodesk.Revit.DB
{
    public class Reference
    {
        private readonly int m_index;

        internal Reference(Element element, GeometryObject geometryObject, int index)
        {
            ElementId = element.Id;
            this.geometryObject = geometryObject;
            m_index = index;
        }

        public ElementId ElementId { get; }

        internal GeometryObject geometryObject { get; }

        public string ConvertToStableRepresentation(Document document) => $"{ElementId.IntegerValue}:{m_index}:LINEAR";
    }
}
