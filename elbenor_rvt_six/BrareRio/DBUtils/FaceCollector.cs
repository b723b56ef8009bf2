using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the faces of the solids of an element's geometry, also those inside its geometry
    /// instances.
    /// </summary>
    public class FaceCollector
    {
        private bool m_convertFromSymbolToInstance;

        /// <summary>
        /// True: the faces of a geometry instance are taken in the instance's coordinates; false:
        /// in the coordinates of its symbol.
        /// </summary>
        public void setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstance = convert;
        }

        /// <summary>
        /// The faces; none for an element without geometry.
        /// </summary>
        public List<GeometryObject> collectGeometryObjects(GeometryElement geometry)
        {
            var faces = new List<GeometryObject>();
            if (geometry == null)
                return faces;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Solid solid)
                {
                    foreach (Face face in solid.Faces)
                        faces.Add(face);
                }
                else if (obj is GeometryInstance instance)
                    faces.AddRange(collectGeometryObjects(m_convertFromSymbolToInstance ? instance.GetInstanceGeometry() : instance.GetSymbolGeometry()));
            }
            return faces;
        }
    }
}
