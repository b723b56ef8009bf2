// Stand-in for the Revit API: the geometry of an element, a list of geometry objects.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { m_objects = new List<GeometryObject>(objects); }

        public IEnumerator<GeometryObject> GetEnumerator() => m_objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
