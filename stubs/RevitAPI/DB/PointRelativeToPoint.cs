// Stand-in for the Revit API: a point placed at an offset from another reference point.
namespace Autodesk.Revit.DB
{
    public class PointRelativeToPoint : PointElementReference
    {
        private readonly Reference m_hostPointReference;

        internal PointRelativeToPoint(Reference hostPointReference) { m_hostPointReference = hostPointReference; }

        public XYZ Delta { get; set; } = XYZ.Zero;

        internal override XYZ position(Document document) =>
            document.GetElement(m_hostPointReference?.ElementId) is ReferencePoint host ? host.Position + Delta : null;
    }
}
