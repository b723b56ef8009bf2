// Stand-in for the Revit API: the application's factory of point references.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }

        public PointOnEdge NewPointOnEdge(Reference edgeReference, PointLocationOnCurve locationOnCurve) => new PointOnEdge(edgeReference, locationOnCurve);

        public PointOnFace NewPointOnFace(Reference faceReference, UV uv) => new PointOnFace(faceReference, uv);

        public PointRelativeToPoint NewPointRelativeToPoint(Reference hostPointReference) => new PointRelativeToPoint(hostPointReference);
    }
}
