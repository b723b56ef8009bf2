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

        /// <summary>The face parameters of the point picked on a face; null for other references.</summary>
        public UV UVPoint { get; internal set; }

        internal GeometryObject geometryObject { get; }

        /// <summary>The end of the curve or edge an end point reference names; -1 for others.</summary>
        private int m_end = -1;

        internal Reference endPoint(int index) =>
            new Reference(ElementId, geometryObject, $"{m_stable}/{index}", ElementReferenceType.REFERENCE_TYPE_NONE) { m_end = index };

        /// <summary>The curve referenced: the curve or the edge's curve, else the curve of the curve
        /// element referenced; null for others.</summary>
        internal Curve curve(Document document) =>
            geometryObject as Curve ?? (geometryObject as Edge)?.AsCurve() ?? (document.GetElement(ElementId) as CurveElement)?.GeometryCurve;

        /// <summary>A point of what is referenced: the end point, a point of the curve, edge or face,
        /// or the element's own point; null when there is none.</summary>
        internal XYZ point(Document document)
        {
            var curve = this.curve(document);
            if (curve != null)
                return curve.GetEndPoint(m_end < 0 ? 0 : m_end);
            if (geometryObject is PlanarFace face)
                return face.Origin;
            switch (document.GetElement(ElementId))
            {
                case ReferencePoint p: return p.Position;
                case ReferencePlane p: return p.BubbleEnd;
                case Grid g: return g.Curve.GetEndPoint(0);
                case Element e when e.Location is LocationPoint lp: return lp.Point;
                case Element e when e.Location is LocationCurve lc: return lc.Curve.GetEndPoint(0);
                default: return null;
            }
        }

        public string ConvertToStableRepresentation(Document document) => m_stable;
    }
}
