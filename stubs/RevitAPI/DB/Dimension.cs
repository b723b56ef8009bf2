// Stand-in for the Revit API: a dimension between references, along a line in a view. Its value is
// measured when it is made: the distances along the line between the points of its references.
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Dimension : Element
    {
        private readonly DimensionSegmentArray m_segments = new DimensionSegmentArray();

        internal Dimension(Document document, View view, Line line, ReferenceArray references, DimensionShape shape)
        {
            View = view;
            Curve = line;
            References = references;
            DimensionShape = shape;
            m_categoryId = new ElementId(BuiltInCategory.OST_Dimensions);
            OwnerViewId = view?.Id ?? ElementId.InvalidElementId;
            var origin = line.Origin;
            var direction = line.Direction;
            var ts = references.Select(r => r.point(document)).Where(p => p != null).Select(p => (p - origin).DotProduct(direction)).OrderBy(t => t).ToList();
            if (ts.Count < 2)
            {
                Origin = origin;
                return;
            }
            Origin = origin + direction * ((ts.First() + ts.Last()) / 2);
            if (ts.Count == 2)
                Value = ts[1] - ts[0];
            else
                for (var i = 0; i + 1 < ts.Count; ++i)
                    m_segments.Append(new DimensionSegment(origin + direction * ((ts[i] + ts[i + 1]) / 2), ts[i + 1] - ts[i]));
        }

        public View View { get; }

        public Curve Curve { get; private set; }

        public ReferenceArray References { get; }

        public DimensionShape DimensionShape { get; }

        /// <summary>The document's first dimension type of the dimension's style; one is made when there is none.</summary>
        public DimensionType DimensionType
        {
            get
            {
                var style = DimensionShape == DimensionShape.Radial ? DimensionStyleType.Radial : DimensionStyleType.Linear;
                var type = Document.GetElement(m_typeId) as DimensionType ?? Document.elements.OfType<DimensionType>().FirstOrDefault(t => t.StyleType == style)
                    ?? Document.add(new DimensionType(style) { Name = style.ToString() });
                m_typeId = type.Id;
                return type;
            }
        }

        /// <summary>True when the segments are of one length.</summary>
        public bool AreSegmentsEqual => m_segments.All(s => System.Math.Abs((s.Value ?? 0) - (m_segments.get_Item(0).Value ?? 0)) <= 1e-9);

        /// <summary>Null for a dimension of several segments.</summary>
        public double? Value { get; internal set; }

        public string ValueString => Value?.ToString(CultureInfo.InvariantCulture) ?? "";

        public XYZ Origin { get; private set; }

        public XYZ TextPosition => Origin;

        public XYZ LeaderEndPosition => Origin;

        /// <summary>0 for a dimension between two references.</summary>
        public int NumberOfSegments => m_segments.Size;

        public DimensionSegmentArray Segments => m_segments;

        /// <summary>The family parameter the dimension drives; null for none.</summary>
        public FamilyParameter FamilyLabel { get; set; }

        public bool IsLocked { get; set; }

        internal override void transformBy(Transform transform)
        {
            base.transformBy(transform);
            Curve = Curve.CreateTransformed(transform);
            Origin = transform.OfPoint(Origin);
        }
    }
}
