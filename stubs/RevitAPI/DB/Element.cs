// Stand-in for the Revit API: an element of a document, with its id, name, category, type,
// parameters, geometry and the extensible-storage entities it carries. An element has every
// built-in parameter: one asked for the first time is added without a value.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private List<GeometryObject> m_shape;
        private Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
        private List<Parameter> m_parameters = new List<Parameter>();
        internal ElementId m_categoryId = ElementId.InvalidElementId;
        internal ElementId m_typeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; }

        /// <summary>False once the element is deleted from its document.</summary>
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;

        /// <summary>Null for an element that is not placed at a point or along a curve.</summary>
        public Location Location { get; internal set; }

        /// <summary>The view of a view-specific element, else invalid.</summary>
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;

        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;

        /// <summary>Null: no element is given an analytical model here.</summary>
        public Structure.AnalyticalModel GetAnalyticalModel() => null;

        public Document Document { get; set; }

        /// <summary>Given by the document when the element is added, and kept for good.</summary>
        public string UniqueId { get; internal set; }

        public virtual string Name { get; set; } = "";

        /// <summary>Null for an element without a category.</summary>
        public Category Category => Document?.Settings.Categories.find(m_categoryId);

        public ElementId GetTypeId() => m_typeId;

        public ElementId ChangeTypeId(ElementId typeId)
        {
            m_typeId = typeId;
            return Id;
        }

        public ParameterSet Parameters => new ParameterSet(m_parameters);

        /// <summary>Null for INVALID.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (parameterId == BuiltInParameter.INVALID)
                return null;
            return m_parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId)
                ?? addParameter(new InternalDefinition(parameterId.ToString(), parameterId), storageOf(parameterId));
        }

        /// <summary>
        /// Every shared parameter is taken as bound to every element: it is there, empty, until it is set.
        /// </summary>
        public Parameter get_Parameter(Guid guid) =>
            m_parameters.FirstOrDefault(p => p.GUID == guid) ?? addParameter(new ExternalDefinition(guid.ToString(), guid), StorageType.None);

        /// <summary>The parameter of the definition; one of a shared or project parameter is added, empty,
        /// when the element has none yet.</summary>
        public Parameter get_Parameter(Definition parameterDefinition) =>
            parameterDefinition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? get_Parameter(d.BuiltInParameter)
            : m_parameters.FirstOrDefault(p => p.Definition.Name == parameterDefinition.Name) ?? addParameter(parameterDefinition, StorageType.None);

        /// <summary>The box around the element's geometry; null for an element without geometry.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            var pts = new List<XYZ>();
            foreach (var g in m_shape ?? new List<GeometryObject>())
            {
                if (g is Solid s && s.Faces.Size > 0)
                {
                    var box = s.GetBoundingBox();
                    pts.Add(box.Min);
                    pts.Add(box.Max);
                }
                else if (g is Curve c)
                    pts.AddRange(c.Tessellate());
                else if (g is Point p)
                    pts.Add(p.Coord);
            }
            if (Location is LocationPoint lp)
                pts.Add(lp.Point);
            else if (Location is LocationCurve lc)
                pts.AddRange(lc.Curve.Tessellate());
            return BoundingBoxXYZ.around(pts);
        }

        /// <summary>The first parameter of this name, null when the element has none.</summary>
        public Parameter LookupParameter(string name) => m_parameters.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>Sets the parameter of the definition, adding it when the element has none.</summary>
        internal void setValue(Definition definition, StorageType storageType, object value)
        {
            var parameter = m_parameters.FirstOrDefault(p => p.Definition.Name == definition.Name) ?? addParameter(definition, storageType);
            parameter.setValue(value);
        }

        internal Parameter addParameter(Definition definition, StorageType storageType)
        {
            var parameter = new Parameter(this, definition, storageType);
            m_parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Null for an element without geometry.</summary>
        public GeometryElement get_Geometry(Options options) => m_shape == null ? null : new GeometryElement(m_shape);

        public GeometryObject GetGeometryObjectFromReference(Reference reference) =>
            reference.ElementId.IntegerValue == Id.IntegerValue ? reference.geometryObject : null;

        /// <summary>An invalid entity when the element carries none of the schema.</summary>
        public Entity GetEntity(Schema schema) => m_entities.TryGetValue(schema.GUID, out var entity) ? new Entity(entity) : new Entity();

        public void SetEntity(Entity entity) => m_entities[entity.Schema.GUID] = new Entity(entity);

        public bool DeleteEntity(Schema schema) => m_entities.Remove(schema.GUID);

        /// <summary>Gives every edge and face of the solids in shape, and every curve, a reference to
        /// this element.</summary>
        internal void setShape(IEnumerable<GeometryObject> shape)
        {
            m_shape = shape.ToList();
            var index = 0;
            foreach (var solid in m_shape.OfType<Solid>())
            {
                foreach (Edge edge in solid.edges())
                    edge.Reference = new Reference(this, edge, ++index);
                foreach (Face face in solid.Faces)
                    face.Reference = new Reference(this, face, ++index, ElementReferenceType.REFERENCE_TYPE_SURFACE);
            }
            foreach (var curve in m_shape.OfType<Curve>())
                curve.Reference = new Reference(this, curve, ++index);
        }

        internal IList<GeometryObject> shape => m_shape;

        /// <summary>Moves the element: its location and its geometry.</summary>
        internal virtual void transformBy(Transform transform)
        {
            Location?.transformBy(transform);
            if (m_shape != null)
                setShape(m_shape.Select(g => transformed(g, transform)).ToList());
        }

        internal static GeometryObject transformed(GeometryObject geometry, Transform transform)
        {
            switch (geometry)
            {
                case Solid s: return s.transformed(transform);
                case Curve c: return c.CreateTransformed(transform);
                case Point p: return Point.Create(transform.OfPoint(p.Coord));
                default: return geometry;
            }
        }

        /// <summary>A copy of the element, with its own parameters and entities, in no document.</summary>
        internal Element copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.m_parameters = new List<Parameter>();
            foreach (var p in m_parameters)
            {
                var parameter = copy.addParameter(p.Definition, p.StorageType);
                parameter.setValue(p.value);
                parameter.IsReadOnly = p.IsReadOnly;
            }
            copy.m_entities = new Dictionary<Guid, Entity>(m_entities);
            copy.Location = Location?.copy(copy);
            copy.Document = null;
            return copy;
        }

        /// <summary>The storage of the built-in parameters that the add-in asks before it sets them;
        /// None (the first value set decides) for the others.</summary>
        private static StorageType storageOf(BuiltInParameter parameterId)
        {
            switch (parameterId)
            {
                case BuiltInParameter.FAMILY_ELEM_SUBCATEGORY:
                case BuiltInParameter.BUILDING_CURVE_GSTYLE:
                    return StorageType.ElementId;
                case BuiltInParameter.IS_VISIBLE_PARAM:
                    return StorageType.Integer;
                default:
                    return StorageType.None;
            }
        }
    }
}
