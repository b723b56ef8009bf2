// Stand-in for the Revit API: a shape point of a slab.
namespace Autodesk.Revit.DB
{
    public class SlabShapeVertex
    {
        internal SlabShapeVertex(XYZ position) { Position = position; }

        public XYZ Position { get; internal set; }
    }
}
