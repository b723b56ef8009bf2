// Stand-in for the Revit API: the units a document displays its values in: metres for lengths.
namespace Autodesk.Revit.DB
{
    public class Units
    {
        public DisplayUnitType GetDisplayUnits(UnitType unitType) => DisplayUnitType.DUT_METERS;
    }
}
