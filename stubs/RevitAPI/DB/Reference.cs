// Stand-in for the Revit API: a reference to an element, or to a geometry object of an element
// (an edge, a face, a curve or an end point of one).
namespace Autodesk.Revit.DB
{
    public class Reference
    {
        private readonly string m_stable;

        private Reference(ElementId elementId, GeometryObject geometryObject, string stable, ElementReferenceType type)
        {
            ElementId = elementId;
            this.geometryObject = geometryObject;
            m_stable = stable;
            ElementReferenceType = type;
        }

        internal Reference(Element element, GeometryObject geometryObject, int index)
            : this(element, geometryObject, index, ElementReferenceType.REFERENCE_TYPE_LINEAR) { }

        internal Reference(Element element, GeometryObject geometryObject, int index, ElementReferenceType type)
            : this(element.Id, geometryObject, $"{element.Id.IntegerValue}:{index}:{(type == ElementReferenceType.REFERENCE_TYPE_SURFACE ? "SURFACE" : "LINEAR")}", type) { }

        /// <summary>A reference to the element itself.</summary>
        public Reference(Element element) : this(element.Id, null, element.Id.IntegerValue.ToString(), ElementReferenceType.REFERENCE_TYPE_NONE) { }

        public ElementId ElementId { get; }

        public ElementReferenceType ElementReferenceType { get; }

        /// <summary>The point picked on the element; null for a reference that was not picked.</summary>
        public XYZ GlobalPoint { get; internal set; }

        internal GeometryObject geometryObject { get; }

        internal Reference endPoint(int index) => new Reference(ElementId, geometryObject, $"{m_stable}/{index}", ElementReferenceType.REFERENCE_TYPE_NONE);

        public string ConvertToStableRepresentation(Document document) => m_stable;
    }
}
