// Stand-in for the Revit API: a bounded surface of a solid, with its edge loops and its reference.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Face : GeometryObject
    {
        /// <summary>The reference to the face in its element; null for a face of no element.</summary>
        public Reference Reference { get; internal set; }

        public abstract Surface GetSurface();

        /// <summary>Where the curve meets the face: Overlap with the points, Subset when it lies in
        /// the face, Disjoint.</summary>
        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);

        /// <summary>The curve where two faces meet.</summary>
        public abstract FaceIntersectionFaceResult Intersect(Face face, out Curve result);

        public FaceIntersectionFaceResult Intersect(Face face) => Intersect(face, out _);

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        /// <summary>The edge loops as curve loops, each curve running along its loop.</summary>
        public IList<CurveLoop> GetEdgesAsCurveLoops() =>
            EdgeLoops.Cast<EdgeArray>().Select(loop => CurveLoop.Create(loop.Cast<Edge>().Select(e => e.AsCurveFollowingFace(this)).ToList())).ToList();

        /// <summary>Triangles covering the face; the level of detail does not change them.</summary>
        public Mesh Triangulate(double levelOfDetail) => Triangulate();

        public abstract double Area { get; }

        public abstract EdgeArrayArray EdgeLoops { get; }

        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;

        public abstract BoundingBoxUV GetBoundingBox();

        /// <summary>True inside the face or on its boundary.</summary>
        public abstract bool IsInside(UV point);

        public abstract XYZ Evaluate(UV point);

        public abstract XYZ ComputeNormal(UV point);

        /// <summary>Origin: the point; BasisX, BasisY: the derivatives along U and V; BasisZ: the normal.</summary>
        public abstract Transform ComputeDerivatives(UV point);

        /// <summary>Null when the point does not project onto the face.</summary>
        public abstract IntersectionResult Project(XYZ point);

        /// <summary>The stand-in triangulates planar faces only.</summary>
        public virtual Mesh Triangulate() => throw new System.NotSupportedException("Only planar faces are triangulated here.");

        internal abstract Face transformed(Transform transform);
    }
}
