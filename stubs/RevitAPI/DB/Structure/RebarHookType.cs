// Stand-in for the Revit API: a hook type, with the multiplier of its straight part.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarHookType : ElementType
    {
        public double StraightLineMultiplier { get; set; }
    }
}
