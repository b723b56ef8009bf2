using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Analysis;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;

namespace BrareRio.Tests
{
    /// <summary>
    /// Axes for the tests: axis data, and an axis element made the way AxisModeler.run makes it
    /// (GirderJobHelpers.AxisMaker runs AxisModeler.run itself; the commands derived from EditAxis
    /// do not load under Mono, see README, "Jobs: girders, rail, truss, tendons" (c)).
    /// </summary>
    static class AxisTestData
    {
        /// <summary>
        /// From the origin along X: a 100 ft line and a 100 ft arc of radius 500 ft turning right;
        /// the height rises evenly from 0 to 10 ft.
        /// </summary>
        public static brarerio.model.bridge.Axis lineAndArc(string uid = "A1")
        {
            var axis = new brarerio.model.bridge.Axis { uid = uid, id = 1 };
            axis.geometry.geometry_type = GeometryType.ixbridge_plan_view;
            axis.geometry.plan_view.origin.direction.x = 1;
            axis.geometry.plan_view.curves.Add(new PlanViewCurve { kind = PlanViewCurveKind.Line, length = 100 });
            axis.geometry.plan_view.curves.Add(new PlanViewCurve { kind = PlanViewCurveKind.Arc, length = 100, start_radius = 500 });
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 0, height = 0 });
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 200, height = 10 });
            return axis;
        }

        /// <summary>
        /// The axis element, as AxisModeler.run makes it: the alignment's curve in a direct shape of
        /// the axis category, the axis data as JSON in its dictionary.
        /// </summary>
        public static DirectShape axisElement(Document doc, brarerio.model.bridge.Axis axis)
        {
            var curve = InfraCurveFactory.toGeoCurve(InfraCurveFactory.computeSofGeoCurve(axis.geometry), true);
            var ds = curve.createModelAsDirectShape(doc, AxisFactory.AxisCategory, StructuralHelper.s_AppID, AxisFactory.GeoID, "Axis " + axis.uid);
            new InfraElementDictionaryAccess(ds).serializeToDictionary(AxisModeler.s_AxisModelData, AxisModeler.serializeToJson(axis));
            return ds;
        }

        /// <summary>
        /// The axis record as ExportAxis writes it to the open analysis database: the axis in meters,
        /// a lane under its packed id, its placements at their stations. Gives what writeCdb gives
        /// (0 when written).
        /// </summary>
        public static int writeAxisRecord(brarerio.model.bridge.Axis axis, BrareRio.DB.FileCdb cdb)
        {
            var exported = InfraCurveFactory.ToMeters(axis);
            var curve = (BrareRio.Geometry.IFCurve3d)InfraCurveFactory.computeSofGeoCurve(exported.geometry);
            string id = exported.id.decodeAxisId();
            curve.setProperties((int)ExportAxis.AxisType.Lane, id, PointConverter.ToVector(InfraCurveFactory.SofGeoCoordinateSystem.BasisZ));
            var placements = new BrareRio.Geometry.Placement_value_vector();
            foreach (var p in exported.placements)
                placements.Add(new BrareRio.Geometry.Placement_value(p.uid, BrareRio.Geometry.IFCurve3d.createPlacement((float)p.station, (int)p.type, 0, 0, 0, 0, p.id)));
            curve.setPlacements(placements);
            return curve.writeCdb(cdb.getIndex(), BrareRio.Analysis.Import.CadbExtractor.c_axisKwh, BrarerioInterface.packId(id));
        }
    }
}
