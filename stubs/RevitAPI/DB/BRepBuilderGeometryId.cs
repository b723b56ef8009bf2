// Stand-in for the Revit API: the id of a face, loop or edge added to a BRep builder.
namespace Autodesk.Revit.DB
{
    public class BRepBuilderGeometryId
    {
        internal BRepBuilderGeometryId(int id) { this.id = id; }

        internal int id { get; }
    }
}
