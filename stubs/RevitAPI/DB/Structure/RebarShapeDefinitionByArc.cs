// Stand-in for the Revit API: a rebar shape defined by an arc.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarShapeDefinitionByArc : RebarShapeDefinition
    {
        internal RebarShapeDefinitionByArc(RebarShapeDefinitionByArcType type) { Type = type; }

        public RebarShapeDefinitionByArcType Type { get; }
    }
}
