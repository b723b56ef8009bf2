// Stand-in for the Revit API: the unit symbol shown after a value.
namespace Autodesk.Revit.DB
{
    public enum UnitSymbolType
    {
        UST_NONE
    }
}
