/*
 * Provides static geometry, material and import helpers for structural analysis. Curve helpers
 * drop section origins or station points that lie too close to the last kept one, remove collinear
 * or self-intersecting entries, and fit interpolation curves through what remains, optionally with
 * tangents. createHorizontalProjection flattens an axis into a horizontal plane before fitting.
 * Material helpers hand matching to MaterialSystem for a family document, and the import helpers
 * open a .cdb file and ask its system data for structural areas or lines, showing an error message
 * on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Import;
using BrareRio.Revit.Infra;

using BrareRio.DB;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Structural helper provides general functions for structural purposes.
    /// </summary>
    internal static class StructuralHelper
    {
        internal static readonly string s_AppID = "BrareRio";

        #region Curves

        /// <summary>
        /// Creates an interpolation curve for given coordinate system.
        /// </summary>
        internal static IGeoCurve createInterpolationCurve(List<AxisSection> sections)
        {
            // Origins closer than ShortCurveTolerance plus 1e-4 to the previous kept origin are
            // dropped first; with fewer than two left no curve can be fitted, so null is returned.
            var preprocessed = preprocessAccordingRevitCurveTolerance(sections);
            if (preprocessed.Count < 2)
            {
                return null;
            }
            // Section origins become the interpolation points and section normals the tangents,
            // one pair per kept section.
            var pts = preprocessed.Select(sc => sc.Origin).ToList();
            var dirs = preprocessed.Select(sc => sc.Normal).ToList();
            var cv = createInterpolationCurve(pts, dirs);
            return cv as RvtCurve;
        }

        /// <summary>
        /// Creates an interpolation curve for given points and directions.
        /// </summary>
        /// <param name="points">Point and corresponding tangent</param>
        internal static IGeoCurve createInterpolationCurve(List<Tuple<XYZ, XYZ>> points)
        {
            // GeomFunc does the same thinning on point-tangent pairs; fewer than two surviving
            // pairs give null.
            var preprocessed = GeomFunc.preprocessAccordingRevitCurveTolerance(points);
            if (preprocessed.Count < 2)
            {
                return null;
            }
            var pts = preprocessed.Select(sc => sc.Item1).ToList();
            var dirs = preprocessed.Select(sc => sc.Item2).ToList();
            var cv = createInterpolationCurve(pts, dirs);
            return cv as RvtCurve;
        }

        internal static IGeoCurve createInterpolationCurve(
            List<XYZ> pts,
            List<XYZ> dirs = null)
        {
            // Tangents are used only when dirs is given; otherwise the points-only overload of the
            // factory is called.
            var cv = dirs != null ?
                CurveFactory.createByInterpolation(pts, dirs) :
                CurveFactory.createByInterpolation(pts);
            return RvtCurve.create(cv);
        }

        /// <summary>
        /// The first section is always kept, so an empty list makes First throw. Each later section
        /// is compared with the last kept one, not the previous input: with threshold d, origins at
        /// 0, 0.6d and 1.2d keep 0 and 1.2d.
        /// </summary>
        internal static List<AxisSection> preprocessAccordingRevitCurveTolerance(
            List<AxisSection> sections,
            double tol = 1.0e-4)
        {
            var preprocessed = new List<AxisSection>();
            preprocessed.Add(sections.First());
            foreach (var sc in sections.Skip(1))
            {
                if (Utils.Math.isGreater(preprocessed.Last().Origin.DistanceTo(sc.Origin), GeomFunc.ShortCurveTolerance + tol))
                {
                    preprocessed.Add(sc);
                }
            }
            return preprocessed;
        }

        internal static List<CurveStation> preprocessAccordingTolerance(
            List<CurveStation> stations,
            double tol)
        {
            // Lists of zero or one station come back unchanged.
            if (stations.Count < 2)
                return stations;

            var preprocessed = new List<CurveStation>();
            preprocessed.Add(stations.First());
            foreach (var sc in stations.Skip(1))
            {
                if (Utils.Math.isGreater(preprocessed.Last().Point.DistanceTo(sc.Point), tol))
                {
                    preprocessed.Add(sc);
                }
            }
            // When isEqual does not accept the distance between the last kept station and the
            // input's final station against 1.0e-4, the last kept entry is replaced by the final
            // station. This makes the list end at the true end while keeping the count.
            if (preprocessed.Count >= 2 &&
                !Utils.Math.isEqual(preprocessed.Last().Point.DistanceTo(stations.Last().Point), 1.0e-4))
            {
                preprocessed[preprocessed.Count - 1] = stations.Last();
            }

            return preprocessed;
        }

        internal static List<CurveStation> preprocessAccordingRevitCurveTolerance(
            List<CurveStation> stations,
            double tol = 1.0e-4)
        {
            // Same thinning, with the spacing raised by Revit's short curve tolerance.
            return preprocessAccordingTolerance(stations, GeomFunc.ShortCurveTolerance + tol);
        }

        /// <summary>
        /// Removes collinear points in direction
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="tol">Parallelism tolerance</param>
        public static List<CurveStation> removeCollinerar(List<CurveStation> pts, double tol = 1e-8)
        {
            // Null or lists of up to two stations are returned as they are.
            if (pts == null || pts.Count <= 2)
                return pts;

            var result = new List<CurveStation>();
            result.Add(pts.First());
            result.Add(pts[1]);

            for (var pIdx = 2; pIdx < pts.Count; ++pIdx)
            {
                var cnt = result.Count;
                // d0 is the direction of the last kept segment and d1 that of the current input
                // segment. If they are parallel, the last kept point is moved forward; e.g.
                // (0,0),(1,0),(2,0),(2,1) becomes (0,0),(2,0),(2,1).
                var d0 = (result[cnt - 1].Point - result[cnt - 2].Point).Normalize();
                var d1 = (pts[pIdx].Point - pts[pIdx - 1].Point).Normalize();

                if (GeometryHelper.isParallel(d0, d1, tol))
                {
                    result[result.Count - 1] = pts[pIdx];
                }
                else
                {
                    result.Add(pts[pIdx]);
                }
            }

            return result;
        }

        internal static List<AxisSection> removeSelfIntersectingSections(
            List<AxisSection> sections,
            double tol = 1.0e-4)
        {
            // The first section is always kept, so the list must not be empty; each later section
            // is kept only if no boundary curve touches the plane of the last kept section, and
            // that plane then moves to it.
            var result = new List<AxisSection>();
            result.Add(sections.First());
            var plane = Plane.CreateByNormalAndOrigin(result.Last().Normal, result.Last().Origin);
            foreach (var sc in sections.Skip(1))
            {
                if (!sc.Boundary.Curves.Any(cv => CurveGeometryHelper.intersectsPlane(cv, plane)))
                {
                    plane = Plane.CreateByNormalAndOrigin(sc.Normal, sc.Origin);
                    result.Add(sc);
                }
            }
            return result;
        }

        internal static IGeoCurve createHorizontalProjection(
            IGeoCurve axis,
            List<Tuple<XYZ, XYZ>> points = null)
        {
            // A null axis gives null.
            if (axis == null)
                return null;

            // The axis direction at parameter 0 is taken from BasisX of its derivatives; a
            // vertical axis would project to a single point, so null is returned.
            var xVec = (axis.computeDerivatives(0.0)).BasisX.Normalize();
            if (GeometryHelper.isParallel(xVec, XYZ.BasisZ))
                return null;

            // Points are projected onto the horizontal plane at the axis start height, so the
            // projection keeps that elevation; directions are vectors, so they use the plane
            // through the origin.
            var geomPlane0 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, axis.evaluate(0.0));
            var geomPlane1 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

            if (points == null)
            {
                // Without given points the axis is tessellated, projected, thinned and fitted
                // without tangents.
                var pts = axis.tessellate().Select(pt => GeometryHelper.orthoProjectIntoPlane(geomPlane0, pt)).ToList();
                var ppProjection = GeomFunc.preprocessAccordingRevitCurveTolerance(pts);
                var cv = createInterpolationCurve(ppProjection);

                return cv as RvtCurve;
            }

            // Given points and tangents are projected pairwise, and the tangents are normalized
            // again because projection shortens them.
            var projPts = points.Select(pt => GeometryHelper.orthoProjectIntoPlane(geomPlane0, pt.Item1)).ToList(); 
            var projDirs = points.Select(it => GeometryHelper.orthoProjectIntoPlane(geomPlane1, it.Item2).Normalize()).ToList(); 
            var datas = projPts.Zip(projDirs, (p, d) => Tuple.Create(p, d)).ToList();
            var hcv = createInterpolationCurve(datas);

            return hcv as RvtCurve;
        }
        #endregion

        #region Materials

        internal static ElementId getOrCreateMaterialInFamilyDocument(
            Document source,
            Document fDoc,
            ElementId matId,
            bool transactionRequired = false)
        {
            // A matId that does not resolve to a material in the source document gives
            // InvalidElementId.
            var m = source.getElement<Autodesk.Revit.DB.Material>(matId);
            if (m == null)
                return ElementId.InvalidElementId;

            return getOrCreateMaterialInFamilyDocument(m, fDoc, transactionRequired);
        }

        internal static ElementId getOrCreateMaterialInFamilyDocument(
            Autodesk.Revit.DB.Material source,
            Document fDoc,
            bool transactionRequired = false)
        {
            // transactionRequired is handed to MaterialSystem, which finds or creates the matching
            // material in fDoc.
            var h = new Analysis.Import.MaterialSystem(fDoc, transactionRequired);
            var result = h.getMatchingMaterial(source);

            return result;
        }
        #endregion

        #region Imports
        internal static bool hasStructuralAreas(string source)
        {
            // A blank path, an extension other than .cdb in any letter case, or a missing file
            // returns false before the database is opened.
            if (string.IsNullOrWhiteSpace(source))
                return false;

            if (System.IO.Path.GetExtension(source).ToLower() != ".cdb")
                return false;

            if (!System.IO.File.Exists(source))
                return false;

            using (var cdb = new FileCdb())
            {
                // An open failure shows the error code and its message, then returns false; the
                // using block disposes the database on every exit.
                var result = cdb.open(source);
                if (result != BrareRio.DB.CdbError.NONE)
                {
                    // show a message
                    Common.showErrorMsg(
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CANNOT_OPEN_CDB"),
                        "StructuralHelper",
                        "Error = " + result.ToString() + "\n" + Common.getCdbErrorMessage(result),
                        "");

                    return false;
                }
                // The index is read before the system-data check so it can appear in that error
                // message.
                var icd = cdb.getIndex();

                // has not system data
                if (!cdb.hasSystemInfoData())
                {
                    Common.showErrorMsg(
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_NO_SYSTEM_DATA_CDB") +
                        " \nicd = " + icd,
                        "StructuralHelper",
                        "",
                        "");
                    return false;
                }

                // Only a positive index leads to querying the system; otherwise the result is
                // false.
                if (icd > 0)
                {
                    var system = new SystemCdb(cdb);
                    return system.hasStructuralAreas();
                }
            }
            return false;
        }

        /// <summary>
        /// Same checks and messages as hasStructuralAreas, but asks the system for structural
        /// lines.
        /// </summary>
        internal static bool hasStructuralLines(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return false;

            if (System.IO.Path.GetExtension(source).ToLower() != ".cdb")
                return false;

            if (!System.IO.File.Exists(source))
                return false;

            using (var cdb = new FileCdb())
            {
                var result = cdb.open(source);
                if (result != BrareRio.DB.CdbError.NONE)
                {
                    // show a message
                    Common.showErrorMsg(
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CANNOT_OPEN_CDB"),
                        "StructuralHelper",
                        "Error = " + result.ToString() + "\n" + Common.getCdbErrorMessage(result),
                        "");

                    return false;
                }
                var icd = cdb.getIndex();

                // has not system data
                if (!cdb.hasSystemInfoData())
                {
                    Common.showErrorMsg(
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_NO_SYSTEM_DATA_CDB") +
                        " \nicd = " + icd,
                        "StructuralHelper",
                        "",
                        "");
                    return false;
                }

                if (icd > 0)
                {
                    var system = new SystemCdb(cdb);
                    return system.hasStructuralLines();
                }
            }
            return false;
        }

        public static int determineLargestAreaLoopIndex(this List<List<Curve>> loops)
        {
            // Null or empty gives -1, and a single loop gives 0 without computing any area.
            if (loops is null || !loops.Any())
                return -1;

            if (loops.Count == 1)
                return 0;

            var maxArea = double.NegativeInfinity;
            var idx = -1;
            for (var i = 0; i < loops.Count; ++i)
            {
                var polygon = CurveGeometryHelper.toPolyline(loops[i]);
                var surfaceNormal = GeometryHelper.calculateSurfaceNormal(polygon);
                // Each loop is turned into a polyline and its signed area taken against its own
                // normal; the absolute value makes winding irrelevant. With equal areas the strict
                // comparison keeps the earlier loop.
                var area = System.Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(polygon, surfaceNormal));
                if (area > maxArea)
                {
                    idx = i;
                    maxArea = area;
                }
            }
            return idx;
        }
        #endregion
    }
}
