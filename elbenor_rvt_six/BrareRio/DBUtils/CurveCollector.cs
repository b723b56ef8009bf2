using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the curves of an element's geometry, also those inside its geometry instances.
    /// </summary>
    public class CurveCollector
    {
        private bool m_convertFromSymbolToInstance;

        /// <summary>
        /// True: the curves of a geometry instance are taken in the instance's coordinates; false:
        /// in the coordinates of its symbol.
        /// </summary>
        public void setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstance = convert;
        }

        /// <summary>
        /// The curves; none for an element without geometry.
        /// </summary>
        public List<GeometryObject> collectGeometryObjects(GeometryElement geometry)
        {
            var curves = new List<GeometryObject>();
            if (geometry == null)
                return curves;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Curve)
                    curves.Add(obj);
                else if (obj is GeometryInstance instance)
                    curves.AddRange(collectGeometryObjects(m_convertFromSymbolToInstance ? instance.GetInstanceGeometry() : instance.GetSymbolGeometry()));
            }
            return curves;
        }
    }
}
