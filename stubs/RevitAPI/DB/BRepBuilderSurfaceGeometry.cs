// Stand-in for the Revit API: the surface of a face added to a BRep builder; only planes here.
namespace Autodesk.Revit.DB
{
    public class BRepBuilderSurfaceGeometry
    {
        private BRepBuilderSurfaceGeometry(Plane plane) { this.plane = plane; }

        internal Plane plane { get; }

        public static BRepBuilderSurfaceGeometry Create(Surface surface, BoundingBoxUV bounds) =>
            new BRepBuilderSurfaceGeometry(surface as Plane ?? throw new System.NotSupportedException("Only planes are built here."));
    }
}
