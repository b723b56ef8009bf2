// Stand-in for the Revit API: whether a fill pattern is for drafting or for models.
namespace Autodesk.Revit.DB
{
    public enum FillPatternTarget
    {
        Drafting,
        Model
    }
}
