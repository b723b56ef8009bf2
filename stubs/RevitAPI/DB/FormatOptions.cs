// Stand-in for the Revit API: how values of one unit type are displayed.
namespace Autodesk.Revit.DB
{
    public class FormatOptions
    {
        public FormatOptions(DisplayUnitType displayUnits) { DisplayUnits = displayUnits; }

        public DisplayUnitType DisplayUnits { get; set; }

        public double Accuracy { get; set; } = 0.001;

        public UnitSymbolType UnitSymbol { get; set; } = UnitSymbolType.UST_NONE;
    }
}
