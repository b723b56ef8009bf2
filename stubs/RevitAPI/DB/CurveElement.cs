// Stand-in for the Revit API: an element drawn along a curve, in a line style; the curve refers back
// to the element. The line style is the one its style parameter names (the subcategory in a family
// document), so setting either sets both.
namespace Autodesk.Revit.DB
{
    public class CurveElement : Element
    {
        private Curve m_curve;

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
            get => Document.GetElement(styleParameter.AsElementId()) ?? Document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).GetGraphicsStyle(GraphicsStyleType.Projection);
            set => styleParameter.Set(value.Id);
        }

        private Parameter styleParameter =>
            get_Parameter(Document.IsFamilyDocument ? BuiltInParameter.FAMILY_ELEM_SUBCATEGORY : BuiltInParameter.BUILDING_CURVE_GSTYLE);

        internal override void transformBy(Transform transform)
        {
            base.transformBy(transform);
            if (m_curve != null)
                GeometryCurve = m_curve.CreateTransformed(transform);
        }
    }
}
