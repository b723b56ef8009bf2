// Stand-in for the Revit API: the built-in element categories.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Lines,
        OST_StructuralFraming,
        OST_StructuralColumns
    }
}
