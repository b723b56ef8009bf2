// Stand-in for the Revit API: an element drawn along a curve, in a line style; the curve refers back
// to the element.
namespace Autodesk.Revit.DB
{
    public class CurveElement : Element
    {
        private Curve m_curve;
        private ElementId m_lineStyleId = ElementId.InvalidElementId;

        public Curve GeometryCurve
        {
            get => m_curve;
            set
            {
                m_curve = value.Clone();
                m_curve.Reference = new Reference(this, m_curve, 0);
            }
        }

        public void SetGeometryCurve(Curve curve, bool overrideJoins) => GeometryCurve = curve;

        public SketchPlane SketchPlane { get; set; }

        public virtual CurveElementType CurveElementType => CurveElementType.Invalid;

        /// <summary>The graphics style of the curve; the Lines category's own style until one is set.</summary>
        public Element LineStyle
        {
            get => Document.GetElement(m_lineStyleId) ?? Document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).GetGraphicsStyle(GraphicsStyleType.Projection);
            set => m_lineStyleId = value.Id;
        }

        internal override void transformBy(Transform transform)
        {
            base.transformBy(transform);
            if (m_curve != null)
                GeometryCurve = m_curve.CreateTransformed(transform);
        }
    }
}
