using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// A curve of a profile with what it comes from: a curve element of a family document, an
    /// edge projected into the profile plane, or a curve of an instance's geometry.
    /// </summary>
    public class AssociatedCurve
    {
        private readonly Document m_document;
        private readonly Curve m_curve;
        private readonly Reference m_reference;

        /// <summary>
        /// A curve of an element's geometry: it has no element of its own, so its id is -1.
        /// </summary>
        public AssociatedCurve(Curve curve, Document document)
        {
            m_document = document;
            m_curve = curve;
            m_reference = curve?.Reference;
            Id = -1;
        }

        /// <summary>
        /// An edge projected into the profile plane; the edge's index gives the id.
        /// </summary>
        public AssociatedCurve(ExtendedEdge edge, Document document)
        {
            m_document = document;
            m_curve = edge.cv;
            m_reference = edge.ed?.Reference;
            Id = edge.Id ?? -1;
        }

        public AssociatedCurve(CurveElement element, Document document)
        {
            m_document = document;
            Element = element;
            m_reference = element.GeometryCurve?.Reference;
            Id = element.Id.IntegerValue;
        }

        /// <summary>
        /// The element id of a curve element, the index of an edge, otherwise -1.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The curve element, or null when the curve comes from geometry.
        /// </summary>
        public CurveElement Element { get; }

        /// <summary>
        /// A curve element's current curve, so it follows changes of the family's parameters.
        /// </summary>
        public Curve GeometryCurve => Element != null ? Element.GeometryCurve : m_curve;

        public Document Document => m_document;

        /// <summary>
        /// The reference of the curve, its edge or its curve element; null when it has none.
        /// </summary>
        public Reference Reference => m_reference;

        /// <summary>
        /// True when the curve comes from geometry rather than from a curve element: it does not
        /// follow changes of the family, so it is collected again after one.
        /// </summary>
        public bool HasGeometricSource => Element == null;

        /// <summary>
        /// False once the curve element has been deleted or replaced, e.g. by a regeneration.
        /// </summary>
        public bool IsValidObject => Element == null || Element.IsValidObject;

        /// <summary>
        /// Set by the caller when the curve runs opposite to the profile it belongs to.
        /// </summary>
        public bool IsReversed { get; set; }

        /// <summary>
        /// The stable representation of the curve's reference, empty without a reference.
        /// </summary>
        public string StableRepresentation => m_reference?.ConvertToStableRepresentation(m_document) ?? string.Empty;
    }
}
