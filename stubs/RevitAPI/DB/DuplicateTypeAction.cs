// Stand-in for the Revit API: the answer of a duplicate type names handler.
namespace Autodesk.Revit.DB
{
    public enum DuplicateTypeAction
    {
        UseDestinationTypes
    }
}
