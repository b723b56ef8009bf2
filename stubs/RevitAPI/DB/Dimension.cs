// Stand-in for the Revit API: a dimension between references, drawn along a line in a view.
namespace Autodesk.Revit.DB
{
    public class Dimension : Element
    {
        internal Dimension(View view, Line line, ReferenceArray references)
        {
            View = view;
            Curve = line;
            References = references;
            m_categoryId = new ElementId(BuiltInCategory.OST_Dimensions);
        }

        public View View { get; }

        public Curve Curve { get; }

        public ReferenceArray References { get; }

        public DimensionShape DimensionShape { get; internal set; } = DimensionShape.Linear;
    }
}
