// Stand-in for the Revit API: the categories of the selected elements.
namespace Autodesk.Revit.DB
{
    public class CategorySet
    {
    }
}
