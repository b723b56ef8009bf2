// Stand-in for the Revit API: a builder of geometry that a direct shape takes as its shape.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public abstract class ShapeBuilder
    {
        /// <summary>The geometry built so far.</summary>
        internal abstract IList<GeometryObject> shape();
    }
}
