// Stand-in for the Revit API: the type of a fabric sheet, with its wire types.
namespace Autodesk.Revit.DB.Structure
{
    public class FabricSheetType : ElementType
    {
        public ElementId MajorDirectionWireType { get; set; } = ElementId.InvalidElementId;

        public ElementId MinorDirectionWireType { get; set; } = ElementId.InvalidElementId;
    }
}
