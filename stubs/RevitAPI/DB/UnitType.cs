// Stand-in for the Revit API: the kind of a value with units.
namespace Autodesk.Revit.DB
{
    public enum UnitType
    {
        UT_Length,
        UT_Undefined,
        UT_Angle,
        UT_Slope,
        UT_Number,
        UT_Reinforcement_Length
    }
}
