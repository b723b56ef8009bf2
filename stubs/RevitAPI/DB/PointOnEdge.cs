// Stand-in for the Revit API: a point placed on a curve or an edge at a location along it.
namespace Autodesk.Revit.DB
{
    public class PointOnEdge : PointElementReference
    {
        private readonly Reference m_edgeReference;

        internal PointOnEdge(Reference edgeReference, PointLocationOnCurve locationOnCurve)
        {
            m_edgeReference = edgeReference;
            LocationOnCurve = locationOnCurve;
        }

        public PointLocationOnCurve LocationOnCurve { get; set; }

        public Reference GetEdgeReference() => m_edgeReference;

        internal override XYZ position(Document document)
        {
            var curve = m_edgeReference?.curve(document);
            if (curve == null)
                return null;
            var value = LocationOnCurve.MeasureFrom == PointOnCurveMeasureFrom.End ? 1 - LocationOnCurve.MeasurementValue : LocationOnCurve.MeasurementValue;
            // Every measurement type except the raw curve parameter is read here as a normalized
            // parameter, whereas Revit measures the segment and chord types by length.
            return LocationOnCurve.MeasurementType == PointOnCurveMeasurementType.NonNormalizedCurveParameter
                ? curve.Evaluate(value, false)
                : curve.Evaluate(value, true);
        }
    }
}
