using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Queries on the geometry of an element.
    /// </summary>
    public static class ElementGeometry
    {
        /// <summary>
        /// The transform of the first geometry instance, which maps symbol to instance
        /// coordinates; the identity when the geometry holds no instance.
        /// </summary>
        public static Transform getSymbolToInstanceTransformation(GeometryElement geomE)
        {
            if (geomE != null)
            {
                foreach (var obj in geomE)
                {
                    var inst = obj as GeometryInstance;
                    if (inst != null)
                    {
                        return inst.Transform;
                    }
                }
            }
            return Transform.Identity;
        }
    }
}
