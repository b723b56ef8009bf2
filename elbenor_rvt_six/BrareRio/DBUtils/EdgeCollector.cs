using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the edges of the solids in an element's geometry, going into geometry instances.
    /// </summary>
    public class EdgeCollector
    {
        private bool m_convertFromSymbolToInstanceCoordinates = true;
        private bool m_collectSymbolGeometryIfStandalone = true;

        /// <summary>
        /// With true (the default) the edges of an instance are taken in instance coordinates,
        /// with false in symbol coordinates.
        /// </summary>
        public void setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstanceCoordinates = convert;
        }

        /// <summary>
        /// True: an instance's edges are those of its instance geometry; false: those of its
        /// symbol geometry, which keep their references (setConvertFromSymbolToInstanceCoordinates).
        /// </summary>
        public bool UseInstanceGeometry
        {
            get { return m_convertFromSymbolToInstanceCoordinates; }
            set { m_convertFromSymbolToInstanceCoordinates = value; }
        }

        /// <summary>
        /// With false the geometry inside instances is skipped, so only the element's own
        /// standalone geometry is collected.
        /// </summary>
        public void setCollectSymbolGeometryIfStandalone(bool collect)
        {
            m_collectSymbolGeometryIfStandalone = collect;
        }

        public IList<GeometryObject> collectGeometryObjects(GeometryElement geomE)
        {
            var res = new List<GeometryObject>();
            collect(geomE, res);
            return res;
        }

        private void collect(GeometryElement geomE, List<GeometryObject> res)
        {
            if (geomE == null)
            {
                return;
            }
            foreach (var obj in geomE)
            {
                if (obj is Solid)
                {
                    foreach (Edge edge in ((Solid)obj).Edges)
                    {
                        res.Add(edge);
                    }
                }
                else if (obj is GeometryInstance && m_collectSymbolGeometryIfStandalone)
                {
                    var inst = (GeometryInstance)obj;
                    collect(m_convertFromSymbolToInstanceCoordinates ? inst.GetInstanceGeometry() : inst.GetSymbolGeometry(), res);
                }
            }
        }
    }
}
