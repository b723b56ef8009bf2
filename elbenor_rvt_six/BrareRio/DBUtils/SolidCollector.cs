using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the solids of an element's geometry, also those inside its geometry instances.
    /// </summary>
    public class SolidCollector
    {
        private bool m_convertFromSymbolToInstance;

        /// <summary>
        /// True (the default): only solids with faces are collected; false: every solid.
        /// </summary>
        public bool ValidateSolid { get; set; } = true;

        /// <summary>
        /// True: the solids of a geometry instance are its instance geometry, as
        /// setConvertFromSymbolToInstanceCoordinates(true) sets it.
        /// </summary>
        public bool UseInstanceGeometry
        {
            get { return m_convertFromSymbolToInstance; }
            set { m_convertFromSymbolToInstance = value; }
        }

        /// <summary>
        /// True: the solids of a geometry instance are taken in the instance's coordinates; false:
        /// in the coordinates of its symbol.
        /// </summary>
        public void setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstance = convert;
        }

        /// <summary>
        /// The solids (with faces, when validated); none for an element without geometry.
        /// </summary>
        public List<GeometryObject> collectGeometryObjects(GeometryElement geometry)
        {
            var solids = new List<GeometryObject>();
            if (geometry == null)
                return solids;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Solid solid && (!ValidateSolid || solid.Faces.Cast<Face>().Any()))
                    solids.Add(solid);
                else if (obj is GeometryInstance instance)
                    solids.AddRange(collectGeometryObjects(m_convertFromSymbolToInstance ? instance.GetInstanceGeometry() : instance.GetSymbolGeometry()));
            }
            return solids;
        }
    }
}
