// Stand-in for the Revit API: a floor, with the editor of its slab shape.
namespace Autodesk.Revit.DB
{
    public class Floor : Element
    {
        internal Floor() { }

        public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();
    }
}
