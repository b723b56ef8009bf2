// Stand-in for the Revit API: the shape points of a slab.
namespace Autodesk.Revit.DB
{
    public class SlabShapeEditor
    {
        internal SlabShapeEditor() { }

        public bool IsEnabled { get; private set; }

        public void Enable() => IsEnabled = true;

        /// <summary>A shape point at the location.</summary>
        public SlabShapeVertex DrawPoint(XYZ location)
        {
            var vertex = new SlabShapeVertex(location);
            SlabShapeVertices.add(vertex);
            return vertex;
        }

        public SlabShapeVertexArray SlabShapeVertices { get; } = new SlabShapeVertexArray();

        /// <summary>Moves the shape point up by the offset; the editor is enabled by it.</summary>
        public void ModifySubElement(SlabShapeVertex vertex, double offset)
        {
            vertex.Position = vertex.Position + XYZ.BasisZ * offset;
            IsEnabled = true;
        }
    }
}
