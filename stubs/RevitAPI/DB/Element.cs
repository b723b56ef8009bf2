// Stand-in for the Revit API: an element of a document, with its id and its geometry.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private List<GeometryObject> m_shape;

        public ElementId Id { get; internal set; }

        public Document Document { get; set; }

        /// <summary>Null for an element without geometry.</summary>
        public GeometryElement get_Geometry(Options options) => m_shape == null ? null : new GeometryElement(m_shape);

        public GeometryObject GetGeometryObjectFromReference(Reference reference) =>
            reference.ElementId.IntegerValue == Id.IntegerValue ? reference.geometryObject : null;

        /// <summary>Gives every edge of the solids in shape a reference to this element.</summary>
        internal void setShape(IEnumerable<GeometryObject> shape)
        {
            m_shape = shape.ToList();
            var index = 0;
            foreach (var solid in m_shape.OfType<Solid>())
                foreach (Edge edge in solid.Edges)
                    edge.Reference = new Reference(this, edge, ++index);
        }
    }
}
