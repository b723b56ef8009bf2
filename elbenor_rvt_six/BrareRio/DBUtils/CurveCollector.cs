using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the curves of an element's geometry, also those inside its geometry instances.
    /// An instance's curves are its instance geometry (copies in the instance's coordinates) or
    /// its symbol's curves, which keep their references, taken in the symbol's coordinates or
    /// moved into the instance's.
    /// </summary>
    public class CurveCollector
    {
        private readonly bool m_expandInstanceGeometry;
        private bool m_convertFromSymbolToInstance;

        /// <param name="collectReferences">false: an instance's curves are its instance geometry
        /// (UseInstanceGeometry), whose curves have no references.</param>
        /// <param name="expandInstanceGeom">false: the curves inside geometry instances are left out.</param>
        public CurveCollector(bool collectReferences = true, bool expandInstanceGeom = true)
        {
            m_expandInstanceGeometry = expandInstanceGeom;
            UseInstanceGeometry = !collectReferences;
        }

        /// <summary>
        /// True: an instance's curves are taken from its instance geometry.
        /// </summary>
        public bool UseInstanceGeometry { get; set; }

        /// <summary>
        /// True: the symbol curves of a geometry instance are moved into the instance's
        /// coordinates; false: they stay in the coordinates of the symbol.
        /// </summary>
        public CurveCollector setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstance = convert;
            return this;
        }

        /// <summary>
        /// The curves; none for an element without geometry.
        /// </summary>
        public List<GeometryObject> collectGeometryObjects(GeometryElement geometry)
        {
            var curves = new List<GeometryObject>();
            collect(geometry, null, curves);
            return curves;
        }

        private void collect(GeometryElement geometry, Transform transform, List<GeometryObject> curves)
        {
            if (geometry == null)
                return;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Curve curve)
                    curves.Add(transform == null ? curve : curve.CreateTransformed(transform));
                else if (obj is GeometryInstance instance && m_expandInstanceGeometry)
                {
                    if (UseInstanceGeometry)
                        collect(instance.GetInstanceGeometry(), transform, curves);
                    else
                    {
                        var toInstance = !m_convertFromSymbolToInstance ? transform
                            : transform == null ? instance.Transform : transform.Multiply(instance.Transform);
                        collect(instance.GetSymbolGeometry(), toInstance, curves);
                    }
                }
            }
        }
    }
}
