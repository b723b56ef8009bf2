// Stand-in for the Revit API: the outcome of checking the curves of a free-form bar.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarFreeFormValidationResult
    {
        Success = 0,
        CurvesNotContinuous = 2
    }
}
