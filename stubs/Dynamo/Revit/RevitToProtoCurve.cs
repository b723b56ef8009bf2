// Stand-in for Dynamo's geometry conversion: Revit curves become one Dynamo curve.
using System.Linq;
using Autodesk.Revit.DB;

namespace Revit.GeometryConversion
{
    public static class RevitToProtoCurve
    {
        private const double c_metersPerFoot = 0.3048;

        /// <summary>The curves joined in their order; with the host unit conversion, Revit's feet become meters.</summary>
        public static Autodesk.DesignScript.Geometry.Curve ToProtoType(CurveArray curves, bool performHostUnitConversion)
        {
            var scale = Transform.Identity.ScaleBasis(performHostUnitConversion ? c_metersPerFoot : 1.0);
            return new Autodesk.DesignScript.Geometry.Curve(curves.Select(c => c.CreateTransformed(scale)).ToList());
        }
    }
}
