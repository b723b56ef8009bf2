// Stand-in for Dynamo's geometry: a curve made of the converted pieces it joins.
using System.Collections.Generic;

namespace Autodesk.DesignScript.Geometry
{
    public class Curve
    {
        internal Curve(IList<Autodesk.Revit.DB.Curve> pieces) { Pieces = pieces; }

        public IList<Autodesk.Revit.DB.Curve> Pieces { get; }
    }
}
