// Stand-in for the Revit API: an element of a document, with its ids, category, geometry, shared
// parameters and the extensible-storage entities it carries.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private List<GeometryObject> m_shape;
        private readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
        private readonly Dictionary<Guid, Parameter> m_sharedParameters = new Dictionary<Guid, Parameter>();

        public ElementId Id { get; internal set; }

        public Document Document { get; set; }

        /// <summary>Given by the document when the element is added, and kept for good.</summary>
        public string UniqueId { get; internal set; }

        /// <summary>Null for an element without a category.</summary>
        public Category Category { get; internal set; }

        /// <summary>
        /// Every shared parameter is taken as bound to every element: it is there, empty, until it is set.
        /// </summary>
        public Parameter get_Parameter(Guid guid) =>
            m_sharedParameters.TryGetValue(guid, out var parameter) ? parameter : m_sharedParameters[guid] = new Parameter(guid);

        /// <summary>Null for an element without geometry.</summary>
        public GeometryElement get_Geometry(Options options) => m_shape == null ? null : new GeometryElement(m_shape);

        public GeometryObject GetGeometryObjectFromReference(Reference reference) =>
            reference.ElementId.IntegerValue == Id.IntegerValue ? reference.geometryObject : null;

        /// <summary>An invalid entity when the element carries none of the schema.</summary>
        public Entity GetEntity(Schema schema) => m_entities.TryGetValue(schema.GUID, out var entity) ? new Entity(entity) : new Entity();

        public void SetEntity(Entity entity) => m_entities[entity.Schema.GUID] = new Entity(entity);

        public bool DeleteEntity(Schema schema) => m_entities.Remove(schema.GUID);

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
