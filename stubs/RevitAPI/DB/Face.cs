// Stand-in for the Revit API: a bounded surface of a solid, with its edge loops.
namespace Autodesk.Revit.DB
{
    public abstract class Face : GeometryObject
    {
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
