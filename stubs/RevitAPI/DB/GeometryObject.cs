// Stand-in for the Revit API: the base of every geometry value an element can hold, with its graphics style.
namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; private set; } = ElementId.InvalidElementId;

        public void SetGraphicsStyleId(ElementId id) => GraphicsStyleId = id;
    }
}
