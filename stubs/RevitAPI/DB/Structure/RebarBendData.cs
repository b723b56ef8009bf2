// Stand-in for the Revit API: the bend data of a bar.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarBendData
    {
        public double BarDiameter { get; set; }

        public double BendRadius { get; set; }

        public double HookBendRadius { get; set; }
    }
}
