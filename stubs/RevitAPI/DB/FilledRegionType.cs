// Stand-in for the Revit API: a type of filled regions.
namespace Autodesk.Revit.DB
{
    public class FilledRegionType : ElementType
    {
    }
}
