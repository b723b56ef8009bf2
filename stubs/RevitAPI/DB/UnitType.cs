// Stand-in for the Revit API: the kind of a value with units.
namespace Autodesk.Revit.DB
{
    public enum UnitType
    {
        UT_Length
    }
}
