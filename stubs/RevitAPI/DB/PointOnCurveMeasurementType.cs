// Stand-in for the Revit API: how a point's place on a curve is measured.
namespace Autodesk.Revit.DB
{
    public enum PointOnCurveMeasurementType
    {
        NonNormalizedCurveParameter,
        NormalizedCurveParameter,
        SegmentLength,
        NormalizedSegmentLength,
        ChordLength
    }
}
