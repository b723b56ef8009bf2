// Stand-in for the Revit API: a type of grids.
namespace Autodesk.Revit.DB
{
    public class GridType : ElementType
    {
    }
}
