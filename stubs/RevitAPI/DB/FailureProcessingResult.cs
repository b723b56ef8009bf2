// Stand-in for the Revit API: what a failures preprocessor asks the host to do next.
namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithCommit,
        ProceedWithRollBack,
        WaitForUserInput
    }
}
