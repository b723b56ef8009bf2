// Stand-in for the Revit API: the shape points of a slab.
namespace Autodesk.Revit.DB
{
    public class SlabShapeEditor
    {
        internal SlabShapeEditor() { }

        public bool IsEnabled { get; private set; }

        public SlabShapeVertexArray SlabShapeVertices { get; } = new SlabShapeVertexArray();
    }
}
