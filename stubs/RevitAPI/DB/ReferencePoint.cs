// Stand-in for the Revit API: a reference point element with its coordinate system; placed on a
// host, it takes the position the host gives it at once.
namespace Autodesk.Revit.DB
{
    public class ReferencePoint : Element
    {
        private PointElementReference m_pointElementReference;
        private Transform m_coordinateSystem = Transform.Identity;

        internal AdaptivePointType? m_adaptiveType;
        internal int m_placementNumber;

        public XYZ Position
        {
            get => m_coordinateSystem.Origin;
            set => m_coordinateSystem.Origin = value;
        }

        public CoordinatePlaneVisibility CoordinatePlaneVisibility { get; set; }

        public bool Visible { get; set; } = true;

        public bool ShowNormalReferencePlaneOnly { get; set; } = true;

        public Transform GetCoordinateSystem() => new Transform(m_coordinateSystem);

        public void SetCoordinateSystem(Transform coordinateSystem) => m_coordinateSystem = new Transform(coordinateSystem);

        /// <summary>The coordinate plane of the point a reference names (XY, YZ or XZ).</summary>
        internal Plane plane(Reference reference)
        {
            var cs = m_coordinateSystem;
            switch (reference.ConvertToStableRepresentation(Document).Split(':')[1])
            {
                case "2": return Plane.CreateByOriginAndBasis(cs.Origin, cs.BasisY, cs.BasisZ);
                case "3": return Plane.CreateByOriginAndBasis(cs.Origin, cs.BasisZ, cs.BasisX);
                default: return Plane.CreateByOriginAndBasis(cs.Origin, cs.BasisX, cs.BasisY);
            }
        }

        public Reference GetCoordinatePlaneReferenceXY() => new Reference(this, null, 1, ElementReferenceType.REFERENCE_TYPE_SURFACE);

        public Reference GetCoordinatePlaneReferenceYZ() => new Reference(this, null, 2, ElementReferenceType.REFERENCE_TYPE_SURFACE);

        public Reference GetCoordinatePlaneReferenceXZ() => new Reference(this, null, 3, ElementReferenceType.REFERENCE_TYPE_SURFACE);

        /// <summary>Null for a free point.</summary>
        public PointElementReference GetPointElementReference() => m_pointElementReference;

        /// <summary>
        /// The position is read from the host only here, once. In this stub, later changes to the
        /// host never move the point, whereas in Revit a hosted point follows its host.
        /// </summary>
        public void SetPointElementReference(PointElementReference pointElementReference)
        {
            m_pointElementReference = pointElementReference;
            var position = pointElementReference?.position(Document);
            if (position != null)
                Position = position;
        }
    }
}
