// Stand-in for the Revit API: builds a solid from planar faces bounded by loops of edges.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class BRepBuilder : ShapeBuilder
    {
        private class FaceData
        {
            public Plane Plane;
            public ElementId Material = ElementId.InvalidElementId;
            public List<List<Curve>> Loops = new List<List<Curve>>();
        }

        private readonly List<object> m_items = new List<object>();
        private Solid m_result;

        public BRepBuilder(BRepType type) { }

        private BRepBuilderGeometryId add(object item)
        {
            m_items.Add(item);
            return new BRepBuilderGeometryId(m_items.Count - 1);
        }

        /// <summary>A reversed face takes the plane's normal reversed.</summary>
        public BRepBuilderGeometryId AddFace(BRepBuilderSurfaceGeometry surface, bool bFaceIsReversed)
        {
            var p = surface.plane;
            var face = new FaceData { Plane = bFaceIsReversed ? Plane.CreateByOriginAndBasis(p.Origin, p.YVec, p.XVec) : p };
            return add(face);
        }

        public void SetFaceMaterialId(BRepBuilderGeometryId faceId, ElementId materialId) => ((FaceData)m_items[faceId.id]).Material = materialId;

        public BRepBuilderGeometryId AddLoop(BRepBuilderGeometryId faceId)
        {
            var face = (FaceData)m_items[faceId.id];
            var loop = new List<Curve>();
            face.Loops.Add(loop);
            return add(loop);
        }

        public BRepBuilderGeometryId AddEdge(BRepBuilderEdgeGeometry edge) => add(edge.curve);

        public BRepBuilderGeometryId AddCoEdge(BRepBuilderGeometryId loopId, BRepBuilderGeometryId edgeId, bool bCoEdgeIsReversed)
        {
            var curve = (Curve)m_items[edgeId.id];
            ((List<Curve>)m_items[loopId.id]).Add(bCoEdgeIsReversed ? curve.CreateReversed() : curve);
            return add(curve);
        }

        public void FinishLoop(BRepBuilderGeometryId loopId) { }

        public void FinishFace(BRepBuilderGeometryId faceId) { }

        /// <summary>Failure when no face has a loop with edges.</summary>
        public BRepBuilderOutcome Finish()
        {
            // Revit validates the topology and fails an invalid body; this stub checks neither
            // loop closure nor shared edges.
            var faces = m_items.OfType<FaceData>().Where(f => f.Loops.Any(l => l.Any())).ToList();
            if (!faces.Any())
                return BRepBuilderOutcome.Failure;
            m_result = new Solid(faces.Select(f => new PlanarFace(f.Plane, f.Loops.Where(l => l.Any()).Cast<IList<Curve>>()) { MaterialElementId = f.Material }));
            return BRepBuilderOutcome.Success;
        }

        /// <summary>
        /// Revit throws when no result is ready and gives it only once; here it is null before a
        /// successful Finish and the same solid after.
        /// </summary>
        public Solid GetResult() => m_result;

        internal override IList<GeometryObject> shape() => m_result == null ? new List<GeometryObject>() : new List<GeometryObject> { m_result };
    }
}
