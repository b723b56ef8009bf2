// Stand-in for the Revit API: the base of every geometry value an element can hold.
namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
    }
}
