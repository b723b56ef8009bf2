/*
 * Reads axis data stored on Revit elements and turns its geometry into a Revit curve list, going
 * from element to Axis, then to a computed curve, then to geometry objects.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;

namespace BrareRio.Infrastructure
{
	public static class AxisAccess
	{
		public static Axis GetAxisData(Element element)
		{
			return AxisModeler.readAxisData(element);
		}
		
		public static bool IsAxis(Element element)
		{
			DirectShape shape = element as DirectShape;
			// Because && short-circuits, readAxisData runs only on DirectShapes already in the
			// axis category.
			return shape != null && shape.Category.Id.IntegerValue == (int)AxisFactory.AxisCategory && 
				AxisModeler.readAxisData(element) != null;
		}

		public static List<Curve> GetAxisGeometry(Element element)
		{
			Axis axis = AxisModeler.readAxisData(element);
			return GetAxisGeometry(axis);
		}
		
		public static List<Curve> GetAxisGeometry(Axis ax)
		{
			// A missing axis gives null, not an empty list, so the element overload also returns
			// null when no axis data is found.
			if (ax == null)
				return null;
			IGeoCurve curve = InfraCurveFactory.computeCurve(ax.geometry);
			var geoObjs = GeomFunc.toGeometryObjects(curve);
			// Cast throws if any geometry object is not a Curve.
			return geoObjs.Cast<Curve>().ToList();
		}
    }
}
