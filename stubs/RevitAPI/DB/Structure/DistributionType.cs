// Stand-in for the Revit API: whether the bars of a set share one shape or vary in length.
namespace Autodesk.Revit.DB.Structure
{
    public enum DistributionType
    {
        Uniform = 0,
        VaryingLength = 1
    }
}
