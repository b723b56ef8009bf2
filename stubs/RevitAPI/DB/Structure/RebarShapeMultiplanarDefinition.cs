// Stand-in for the Revit API: the multiplanar definition of a rebar shape.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarShapeMultiplanarDefinition
    {
        public double OutOfPlaneBendDiameter { get; set; }

        public bool IsDuplicateShapePresent { get; set; }

        public bool IsStartConnectorPresent { get; set; }

        public bool IsEndConnectorPresent { get; set; }
    }
}
