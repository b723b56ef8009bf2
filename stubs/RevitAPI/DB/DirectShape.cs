// Stand-in for the Revit API: an element whose geometry is set directly.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DirectShape : Element
    {
        private DirectShape() { }

        public static DirectShape CreateElement(Document document, ElementId categoryId) => document.add(new DirectShape { m_categoryId = categoryId });

        public string ApplicationId { get; set; }

        public string ApplicationDataId { get; set; }

        public void SetShape(IList<GeometryObject> shape) => setShape(shape);
    }
}
