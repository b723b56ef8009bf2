// Stand-in for the Revit API: the curve of an edge added to a BRep builder.
namespace Autodesk.Revit.DB
{
    public class BRepBuilderEdgeGeometry
    {
        private BRepBuilderEdgeGeometry(Curve curve) { this.curve = curve; }

        internal Curve curve { get; }

        public static BRepBuilderEdgeGeometry Create(Curve curve) => new BRepBuilderEdgeGeometry(curve);
    }
}
