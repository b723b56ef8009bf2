// Stand-in for the Revit API: operations on solids.
namespace Autodesk.Revit.DB
{
    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.transformed(transform);
    }
}
