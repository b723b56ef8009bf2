/*
 * Unwraps Dynamo elements to their Revit element, tests whether it is an axis and converts its
 * axis curves into a single Dynamo curve.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Revit.Elements;
using Revit.GeometryConversion;

namespace BrareRio.Dynamo.Infra
{
	public static class Axis
	{
		public static bool IsAxis(global::Revit.Elements.Element element)
		{
			var element_rvt = element.InternalElement;

			return BrareRio.Infrastructure.AxisAccess.IsAxis(element_rvt);
		}

		public static Autodesk.DesignScript.Geometry.Curve GetAxisGeometry(global::Revit.Elements.Element element)
		{
			var element_rvt = element.InternalElement;

			var curves = BrareRio.Infrastructure.AxisAccess.GetAxisGeometry(element_rvt);

			// A null or empty result gives null rather than a curve.
			if (curves == null || !curves.Any())
				return null;

			// The curves go into one CurveArray so the conversion takes them together and returns
			// one curve.
			var arr = new CurveArray();
			curves.ForEach(act => arr.Append(act));

			return RevitToProtoCurve.ToProtoType(arr, true);
		}
	}
}
