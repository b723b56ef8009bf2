/*
 * Builds an exportable cross-section from one or more elevation sections by threading curves
 * through the matching nodes of the sections, then writes the section as polygon text. A factory
 * overload fills ShapeCurves with one list per loop set and marks only the first set as outer.
 * Each curve keeps one copy in the input units and one metre-scaled copy, and gets a new Guid.
 * Curve codes are assigned through SetShapeCurveKwl, and Kwl and Material must be set before
 * GetBrarerioDefinition, which returns empty without them.
 */
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

using System.Linq;
using System.Text;

namespace BrareRio.Revit.Infra
{
    class ExportableParametricSection : ICabdExportable
    {
        /// <summary>
        /// Holds a copy of the input sections. It stays null for the empty factory, and
        /// GetBrarerioDefinition reads vertex coordinates from its first entry.
        /// </summary>
        private List<ElevationSection> m_parametricSections;

        /// <summary>
        /// The outer index is the loop set and the inner index is the curve within that loop; the
        /// same two indices address the original node loops during export.
        /// </summary>
        private List<List<ParametricSectionCurve>> ShapeCurves { get; set; }

        public int ShapeCurvesCount { get { return ShapeCurves.Count; } }

        private ExportableParametricSection()
        {
            ShapeCurves = new List<List<ParametricSectionCurve>>();
        }

        /// <summary>
        /// Access to the section kwl of this object
        /// </summary>
        public int Kwl { get; set; } = -1;

        public ExportableMaterial Material { get; set; }

        public static ExportableParametricSection CreateSection()
        {
            return new ExportableParametricSection();
        }

        /// <summary>
        /// Returns null when the list is empty. The list is copied, so later changes to the
        /// caller's list do not reach the section.
        /// </summary>
        public static ExportableParametricSection CreateSection(List<ElevationSection> sections)
        {
            var section = new ExportableParametricSection()
            {
                m_parametricSections = new List<ElevationSection>(sections)
            };

            bool isSectionCreated = section.DefineShapeCurves();
            return isSectionCreated ? section : null;
        }

        /// <summary>
        /// All sets are flattened into m_parametricSections, so export reads nodes from the first
        /// section of the first set, while the curves are built per set and then joined.
        /// </summary>
        public static ExportableParametricSection CreateSection(List<List<ElevationSection>> sections)
        {
            ExportableParametricSection section = new ExportableParametricSection()
            {
                m_parametricSections = new List<ElevationSection>(sections.SelectMany(set => set))
            };

            bool isSectionCreated = section.DefineShapeCurves(sections);
            return isSectionCreated ? section : null;
        }

        /// <summary>
        /// Define brarerio curves from the sections geometry
        /// </summary>
        private bool DefineShapeCurves(List<List<ElevationSection>> sections)
        {
            if (sections == null || !sections.Any())
                return false; // fail

            // Clearing first makes a repeated call replace the loops instead of appending to them.
            if (ShapeCurves.Any())
                ShapeCurves.Clear();

            var allSections = new List<List<List<ParametricSectionCurve>>>();

            var localZ = PointConverter.ToVector(InfraCurveFactory.SofGeoCoordinateSystem.BasisZ);
            foreach (var sectionSet in sections)
            {
                // A set with one section gives nothing to run across and is skipped. If every set
                // is skipped, the method still returns true with no loops.
                if (sectionSet.Count <= 1)
                    continue;

                // Each section contributes its node loops. The two Transpose calls regroup these
                // nested lists so that each point sequence handed to the curve builder runs across
                // the sections of this set.
                var sectionNodes = new List<List<List<XYZ>>>(sectionSet.Select(sc => sc.getNodesLoops()).ToList()).Transpose();

                var loopSection = new List<List<ParametricSectionCurve>>();                

                // Only the first loop set of each section set is marked as outer.
                bool isOuter = true;
                foreach (var nodeLoopSet in sectionNodes)
                {
                    var pointSet = nodeLoopSet.Transpose();

                    var pointLoops = DefineShapeCurves(pointSet, isOuter, localZ);

                    if (pointLoops.Any())
                        loopSection.Add(pointLoops);

                    isOuter = false;
                }

                if (loopSection.Any())
                    allSections.Add(loopSection);

            }
            // Every kept set must yield the same number of loops, or the whole definition fails;
            // sets with 2 and 2 loops pass, while sets with 2 and 1 loops fail.
            int nseg = allSections.FirstOrDefault()?.Count ?? 0;
            if (!allSections.All(seg => seg.Count == nseg)) return false;

            // Curves at the same loop and position in each set are joined: their polygonal
            // approximations are concatenated in set order and reinterpolated into one NURBS, for
            // both the input-unit curve and the scaled curve.
            foreach (var seg in allSections.Transpose())
            {
                var loop = new List<ParametricSectionCurve>();
                foreach (var loopSec in seg.Transpose())
                {
                    // Guid, Kwl and the outer flag come from the first set's curve; the curves of
                    // the other sets only add points.
                    var loopmeta = loopSec.First();
                    var shapeCurve = CurveFactory.NurbsByInterpolation(loopSec.Select(cv => cv.ShapeCurve.getPolygonalApproximation()).SelectMany(pt => pt.ToList()).ToList());
                    var exportableCurve = CurveFactory.NurbsByInterpolation(
                        loopSec.Select(cv => cv.ExportableShapeCurve.getPolygonalApproximation()).SelectMany(pt => pt.ToList()).ToList());

                    shapeCurve.setLocalZ(localZ);
                    exportableCurve.setLocalZ(localZ);
                    exportableCurve.setProperties(10, loopmeta.Guid, localZ);

                    var cr = new ParametricSectionCurve()
                    {
                        IsOuterLoop = loopmeta.IsOuterLoop,
                        Guid = loopmeta.Guid,
                        Kwl = loopmeta.Kwl,
                        ShapeCurve = shapeCurve,
                        ExportableShapeCurve = exportableCurve,
                    };
                    loop.Add(cr);
                }
                ShapeCurves.Add(loop);
            }

            return true;
        }

        /// <summary>
        /// Define brarerio curves from the sections geometry
        /// </summary>
        private bool DefineShapeCurves()
        {
            if (m_parametricSections == null || !m_parametricSections.Any())
                return false; // fail

            if (ShapeCurves.Any())
                ShapeCurves.Clear();

            // Uses the same regrouping as the multi-set path, but over all given sections at once.
            // It returns true even when no curve could be built.
            var sectionNodes = new List<List<List<XYZ>>>(
                                    m_parametricSections.Select(sc => sc.getNodesLoops()).ToList()).Transpose();

            bool isOuter = true;
            foreach (var nodeLoopSet in sectionNodes)
            {
                var pointSet = nodeLoopSet.Transpose();

                Vector3d localZ = PointConverter.ToVector(InfraCurveFactory.SofGeoCoordinateSystem.BasisZ);

                var pointLoops = DefineShapeCurves(pointSet, isOuter, localZ);

                if (pointLoops.Any())
                    ShapeCurves.Add(pointLoops);

                isOuter = false;
            }

            return true;
        }

        /// <summary>
        /// Make a shape curve from the given points sequence
        /// </summary>
        /// <param name="pointSet">Point Sequence</param>
        private List<ParametricSectionCurve> DefineShapeCurves(List<List<XYZ>> pointSet, bool isOuter, Vector3d localZ)
        {
            var curves = new List<ParametricSectionCurve>();

            foreach (var pointSequence in pointSet)
            {
                var shapeCurve = InfraCurveFactory.CreateAsGeoCurve(pointSequence, ParametrizationMode.UniformDistribution);
                // A sequence that yields no curve is dropped, so a loop can hold fewer curves than
                // it has point sequences.
                if (shapeCurve == null) continue;

                // The exportable copy is scaled by 0.3048, the foot-to-metre factor, while
                // ShapeCurve keeps the input units.
                var clonedPoints = pointSequence.Select(pt => pt * 0.3048).ToList();
                var exportableShapeCurve = InfraCurveFactory.CreateAsGeoCurve(clonedPoints, ParametrizationMode.UniformDistribution);
                if (exportableShapeCurve == null) continue;

                // A new Guid gives each curve its identity; Kwl starts at -1 until
                // SetShapeCurveKwl assigns a code.
                var kwl = Guid.NewGuid().ToString();
                exportableShapeCurve.setProperties(10, kwl, localZ);

                curves.Add(new ParametricSectionCurve()
                {
                    ShapeCurve = shapeCurve,
                    ExportableShapeCurve = exportableShapeCurve,
                    Guid = kwl,
                    Kwl = -1,
                    IsOuterLoop = isOuter
                });
            }

            return curves;
        }

        private class ParametricSectionCurve
        {
            public string Guid;
            public int Kwl;

            public IFCurve3d ShapeCurve;
            public IFCurve3d ExportableShapeCurve;

            public bool IsOuterLoop;
        }

        public IFCurve3d GetExportableShapeCurve(int i, int loop = 0)
        {
            // A loop index out of range returns null.
            var curveLoop = ShapeCurves.ElementAtOrDefault(loop);
            if (curveLoop == null) return null;

            var sc = curveLoop.ElementAtOrDefault(i);
            return sc.ExportableShapeCurve;
        }

        public int GetShapeLoopCount(int loop)
        {
            return ShapeCurves.ElementAtOrDefault(loop)?.Count ?? 0;

        }
        /// <summary>
        /// Returns -1 both for any index out of range and for a curve that has no assigned code.
        /// </summary>
        public int GetShapeCurveKwl(int i, int loop = 0)
        {
            return ShapeCurves.ElementAtOrDefault(loop)?.ElementAtOrDefault(i)?.Kwl ?? -1;
        }

        /// <summary>
        /// Indices out of range are ignored without effect.
        /// </summary>
        public void SetShapeCurveKwl(int i, int code, int loop = 0)
        {
            var curve = ShapeCurves.ElementAtOrDefault(loop)?.ElementAtOrDefault(i);
            if (curve != null) curve.Kwl = code;
        }

        public bool HasShapeCurveKwl(int i, int loop = 0)
        {
            // A code of zero counts as unassigned, just like the initial -1.
            return GetShapeCurveKwl(i, loop) > 0;
        }

        public string GetBrarerioDefinition(params int[] parameters)
        {
            // The curve check also keeps the null m_parametricSections of an empty section from
            // being read.
            if (!ShapeCurves.Any() || Kwl <= 0 || Material == null)
                return string.Empty;

            var sb = new StringBuilder();
            sb.AppendLine(string.Format("SECT {0} MNO {1}", Kwl, Material.Kwl));

            var loops = m_parametricSections.First().getOriginalNodesLoops();

            int nodeId = 0;
            for (int loopIdx = 0; loopIdx < ShapeCurves.Count; loopIdx++)
            {
                var loop = ShapeCurves[loopIdx];
                const string tab = "   ";
                // A loop whose first curve is outer carries the material number; inner loops get
                // MNO 0.
                sb.AppendLine(string.Format("{0}POLY O MNO {1}", tab, loop.First().IsOuterLoop ? Material.Kwl : 0));

                for (int i = 0; i < loop.Count; i++)
                {
                    var curve = loop[i];
                    // Coordinates come from the first section's original nodes at the same loop
                    // and position, mapped to U = -Y and V = -Z, then converted with ft2m and
                    // printed with four decimals.
                    Autodesk.Revit.DB.UV aquaPoint = ToAquaPoint(loops[loopIdx][i]);

                    var UV = Math.Round(BrareRio.Utils.Units.ft2m(aquaPoint.U), 4).ToString("F4", CabdExportEngine.CulturalInfo);
                    var VV = Math.Round(BrareRio.Utils.Units.ft2m(aquaPoint.V), 4).ToString("F4", CabdExportEngine.CulturalInfo);
                    // Vertex names count up across all loops rather than restarting per loop; 7
                    // becomes V007 and 1234 stays V1234.
                    var n = (nodeId++).ToString("000.#", CabdExportEngine.CulturalInfo);

                    // Each vertex refers to its curve through the curve Kwl passed to
                    // decodeAxisId, so codes should be assigned before this call.
                    sb.AppendLine("   VERT 'V" + n + "' Y " + UV + " \tZ " + VV + " \t- - O REFS '@" + curve.Kwl.decodeAxisId() + "'");
                }
            }

            return sb.ToString();
        }
        public static string GetTestDefinition()
        {
            return "SCIT 99 MNO 1 D 10[mm]";
        }

        /// <summary>
        /// Drops X and negates Y and Z to get the U and V of the section plane.
        /// </summary>
        UV ToAquaPoint(XYZ yz) { return new UV(-yz.Y, -yz.Z); }

    }
}
