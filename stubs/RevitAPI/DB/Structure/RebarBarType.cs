// Stand-in for the Revit API: the type of a bar: its diameter and bend diameters.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarBarType : ElementType
    {
        /// <summary>A new bar type of the document.</summary>
        public static RebarBarType Create(Document doc) => doc.add(new RebarBarType());

        public double BarDiameter { get; set; }

        public double StandardBendDiameter { get; set; }

        public double StirrupTieBendDiameter { get; set; }

        /// <summary>The straight part of a hook: its multiplier times the bar diameter.</summary>
        public double GetHookLength(ElementId hookId) =>
            Document.GetElement(hookId) is RebarHookType hook ? hook.StraightLineMultiplier * BarDiameter : 0;

        internal override void copyTypeData(ElementType copy)
        {
            var type = (RebarBarType)copy;
            type.BarDiameter = BarDiameter;
            type.StandardBendDiameter = StandardBendDiameter;
            type.StirrupTieBendDiameter = StirrupTieBendDiameter;
        }
    }
}
