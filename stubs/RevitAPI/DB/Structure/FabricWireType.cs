// Stand-in for the Revit API: the type of a fabric wire, with its diameters.
namespace Autodesk.Revit.DB.Structure
{
    public class FabricWireType : ElementType
    {
        public double WireDiameter { get; set; }

        public double BendDiameter { get; set; }
    }
}
