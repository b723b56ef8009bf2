// Stand-in for the Revit API: the length rounding that applies to a reinforcement element. No
// rounding is set here.
namespace Autodesk.Revit.DB.Structure
{
    public class ReinforcementRoundingManager
    {
        public DisplayUnitType LengthDisplayUnit => DisplayUnitType.DUT_METERS;

        public ReinforcementRoundingSource ApplicableReinforcementRoundingSource => ReinforcementRoundingSource.NoRounding;

        public double ApplicableSegmentLengthRounding => 0;

        public double ApplicableTotalLengthRounding => 0;

        public RoundingMethod ApplicableSegmentLengthRoundingMethod => RoundingMethod.Nearest;

        public RoundingMethod ApplicableTotalLengthRoundingMethod => RoundingMethod.Nearest;
    }
}
