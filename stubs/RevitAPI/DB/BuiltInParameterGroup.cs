// Stand-in for the Revit API: the group a parameter is shown under.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_GEOMETRY,
        PG_DATA,
        PG_CONSTRAINTS,
        PG_IDENTITY_DATA
    }
}
