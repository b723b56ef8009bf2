// Stand-in for the Revit API: one segment of a dimension between two of its references.
namespace Autodesk.Revit.DB
{
    public class DimensionSegment
    {
        internal DimensionSegment(XYZ origin, double value)
        {
            Origin = origin;
            Value = value;
        }

        public XYZ Origin { get; }

        public double? Value { get; }

        public string ValueString => Value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";

        public XYZ TextPosition => Origin;

        public XYZ LeaderEndPosition => Origin;
    }
}
