// Stand-in for the Revit API: symbol geometry placed by a transform, as family instances hold it.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement m_symbolGeometry;

        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            m_symbolGeometry = symbolGeometry;
            Transform = transform;
        }

        /// <summary>From symbol to instance coordinates.</summary>
        public Transform Transform { get; }

        public GeometryElement GetSymbolGeometry() => m_symbolGeometry;

        /// <summary>Curves, solids and nested instances moved into instance coordinates.</summary>
        public GeometryElement GetInstanceGeometry() => new GeometryElement(m_symbolGeometry.Select(o =>
            o is Curve ? ((Curve)o).CreateTransformed(Transform)
            : o is Solid ? ((Solid)o).transformed(Transform)
            : o is GeometryInstance ? new GeometryInstance(((GeometryInstance)o).m_symbolGeometry, Transform.Multiply(((GeometryInstance)o).Transform))
            : o));
    }
}
