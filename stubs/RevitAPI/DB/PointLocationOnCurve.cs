// Stand-in for the Revit API: the place of a point on a curve.
namespace Autodesk.Revit.DB
{
    public class PointLocationOnCurve
    {
        public PointLocationOnCurve(PointOnCurveMeasurementType measurementType, double measurementValue, PointOnCurveMeasureFrom measureFrom)
        {
            MeasurementType = measurementType;
            MeasurementValue = measurementValue;
            MeasureFrom = measureFrom;
        }

        public PointOnCurveMeasurementType MeasurementType { get; set; }

        public double MeasurementValue { get; set; }

        public PointOnCurveMeasureFrom MeasureFrom { get; set; }
    }
}
