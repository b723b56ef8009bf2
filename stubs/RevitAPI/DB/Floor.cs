// Stand-in for the Revit API: a floor, with the editor of its slab shape; its faces are the
// horizontal faces of its geometry.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Floor : Element
    {
        internal Floor() { }

        public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();

        /// <summary>The outward normal of the top or bottom face above or below the point; the
        /// vertical when the floor has no face there.</summary>
        public XYZ GetNormalAtVerticalProjectionPoint(XYZ point, FloorFace floorFace)
        {
            var up = floorFace == FloorFace.Top;
            var faces = (shape ?? new System.Collections.Generic.List<GeometryObject>()).OfType<Solid>().SelectMany(s => s.faces).OfType<PlanarFace>()
                .Where(f => up ? f.FaceNormal.Z > 1e-9 : f.FaceNormal.Z < -1e-9);
            var hit = faces.FirstOrDefault(f => f.Project(point - XYZ.BasisZ * ((point - f.Origin).DotProduct(f.FaceNormal) / f.FaceNormal.Z)) != null);
            return hit?.FaceNormal ?? (up ? XYZ.BasisZ : -XYZ.BasisZ);
        }
    }
}
