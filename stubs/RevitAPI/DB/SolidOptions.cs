// Stand-in for the Revit API: the material and graphics style of a created solid.
namespace Autodesk.Revit.DB
{
    public class SolidOptions
    {
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId)
        {
            MaterialId = materialId;
        }

        /// <summary>The material of the faces of the solid.</summary>
        public ElementId MaterialId { get; set; }
    }
}
