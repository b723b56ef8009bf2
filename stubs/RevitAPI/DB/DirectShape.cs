// Stand-in for the Revit API: an element whose geometry is set directly.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DirectShape : Element
    {
        private DirectShape() { }

        public static DirectShape CreateElement(Document document, ElementId categoryId) => document.add(new DirectShape { m_categoryId = categoryId });

        public string ApplicationId { get; set; }

        public string ApplicationDataId { get; set; }

        public void SetShape(IList<GeometryObject> shape) => setShape(shape);

        public void SetShape(ShapeBuilder shapeBuilder) => setShape(shapeBuilder.shape());

        public void AppendShape(IList<GeometryObject> piece) => setShape((this.shape ?? new List<GeometryObject>()).Concat(piece));

        /// <summary>Solids, meshes, curves and points make a direct shape.</summary>
        public bool IsValidGeometry(GeometryObject geometry) => geometry is Solid || geometry is Mesh || geometry is Curve || geometry is Point;

        public void SetName(string name) => Name = name;

        public ElementId TypeId => m_typeId;
    }
}
