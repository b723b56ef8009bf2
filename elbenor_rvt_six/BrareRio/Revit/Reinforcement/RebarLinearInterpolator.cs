/*
 * Generates reinforcement between two existing bars by interpolating their shapes. Bars can run
 * parallel along a distribution curve, or transverse along curves keyed by profile index. Every
 * public entry point goes through interpolateAndExtend. It asks the base class for interpolation
 * profiles and drops the first and last profiles, which belong to the two source bars. From the
 * rest it builds parallel bar definitions. For transverse bars it offsets the full profile set,
 * places bars along each keyed curve and removes duplicates. The definitions then become either
 * Rebar elements or RebarContainers, with one container set per transverse curve.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Reinforcement
{
    public class RebarLinearInterpolator : RebarInterpolator, IReinforcementExtender
    {
        /// <summary>
        /// Rule for transverse bars; it stays null when no transverse rule pair is passed in.
        /// </summary>
        private RebarDistributionRule m_layoutTrans;
        /// <summary>
        /// Transverse path curves keyed by profile index; completeRebarCurvesOrientation can
        /// replace this map with a re-keyed copy.
        /// </summary>
        private Dictionary<Int32, Curve> m_transCurves;

        /// <summary>
        /// Transverse bars are produced only when a rule exists and at least one keyed curve is
        /// present; the null check short-circuits before the map is touched.
        /// </summary>
        private bool GenerateTransversal
        {
            get
            {
                return m_layoutTrans != null && m_transCurves.Any();
            }
        }

        /// <summary>
        /// A null value means the rule left creation unspecified, and callers then treat it as
        /// true.
        /// </summary>
        private bool? GenerateParallel { get; set; }

        /// <summary>
        /// Passes the distribution curve and the orthogonal-to-path flag to the base class. This
        /// changes the caller's transverse rule object: if it has no bar type, it takes the
        /// parallel layout's bar type.
        /// </summary>
        public RebarLinearInterpolator(Document revitDoc, Rebar barA, Rebar barB, Curve distributionCurve, ParallelRfcDef rule, SofPair<RebarDistributionRule, Dictionary<Int32, Curve>> transRfcRule = null)
            : base(revitDoc, barA, barB, distributionCurve, rule.Layout, rule.Orthogonal2Path)
        {
            GenerateParallel = rule.Create;
            if (transRfcRule != null)
            {
                m_layoutTrans = transRfcRule.First;
                m_transCurves = transRfcRule.Second;
                if (m_layoutTrans.BarType == null)
                {
                    m_layoutTrans.BarType = m_layout.BarType;
                }
            }
        }

        /// <summary>
        /// Same as the other constructor, but without an explicit distribution curve or orthogonal
        /// flag.
        /// </summary>
        public RebarLinearInterpolator(Document revitDoc, Rebar barA, Rebar barB, ParallelRfcDef rule, SofPair<RebarDistributionRule, Dictionary<Int32, Curve>> transRfcRule = null)
            : base(revitDoc, barA, barB, rule.Layout)
        {
            GenerateParallel = rule.Create;
            if (transRfcRule != null)
            {
                m_layoutTrans = transRfcRule.First;
                m_transCurves = transRfcRule.Second;
                if (m_layoutTrans.BarType == null)
                {
                    m_layoutTrans.BarType = m_layout.BarType;
                }
            }
        }

        public override List<Rebar> distributeRebar()
        {
            // Requests both parallel and transverse bars; the parallel flag falls back to true
            // when unset.
            return interpolateAndExtendRebar(GenerateParallel.HasValue ? GenerateParallel.Value : true, true);
        }

        public List<RebarContainer> distributeRebarContainer()
        {
            return interpolateAndExtendContainer(GenerateParallel.HasValue ? GenerateParallel.Value : true, true);
        }

        public List<Rebar> extendParallely()
        {
            // Same parallel default, but no transverse bars.
            return interpolateAndExtendRebar(GenerateParallel.HasValue ? GenerateParallel.Value : true, false);
        }

        public List<Rebar> extendTransversely()
        {
            if (!GenerateTransversal)
            {
                return new List<Rebar>();
            }
            // Transverse bars only, with parallel bars switched off.
            return interpolateAndExtendRebar(false, true);
        }

        protected override void completeRebarCurvesOrientation()
        {
            // Nothing to re-key when transverse generation is off or there is only one profile.
            if (!GenerateTransversal || m_curves_0.Count == 1)
                return;

            Int32 max = m_curves_0.Count - 1;
            Dictionary<Int32, Curve> trans_reversed = new Dictionary<Int32, Curve>();
            foreach (var it in m_transCurves)
            {
                // Mirrors each index so it matches the reversed profile order, and reverses each
                // curve as well; with 5 profiles, max is 4, so key 1 becomes 3 and key 0 becomes
                // 4.
                Int32 new_key = max - it.Key;
                trans_reversed[new_key] = it.Value.CreateReversed();
            }
            m_transCurves = trans_reversed;
        }

        private SofPair<List<RevitRebar>, Dictionary<Int32, List<RevitRebar>>> interpolateAndExtend(bool parallel, bool transversal, bool adjust2Solid = false)
        {
            IList<IList<Curve>> firstSet;
            List<Double> interpolationCoeffs;
            List<XYZ> rebarNormals;

            // A failure to build profiles shows up as null, which the callers turn into a null
            // result.
            if (!defineInterpolationProfiles(m_host, adjust2Solid, out firstSet, out interpolationCoeffs, out rebarNormals))
            {
                return null;
            }

            // Take then Skip drops both end profiles; for 5 profiles this keeps indices 1 to 3,
            // and for fewer than 3 nothing is left. The coefficient and normal lists are trimmed
            // the same way so they stay aligned.
            IList<IList<Curve>> orientedProfiles = firstSet.Take(firstSet.Count - 1).Skip(1).ToList();
            List<Double> orientedInterpolationCoeffs = interpolationCoeffs.Take(interpolationCoeffs.Count - 1).Skip(1).ToList();
            List<XYZ> orientedNormals = rebarNormals.Take(rebarNormals.Count - 1).Skip(1).ToList();

            List<RevitRebar> defsParallel = parallel ? createRebarForCurves(orientedProfiles, m_dCurve, orientedInterpolationCoeffs, orientedNormals) : new List<RevitRebar>();

            Dictionary<int, List<RevitRebar>> defsTransversal = new Dictionary<Int32, List<RevitRebar>>();
            if (transversal && GenerateTransversal)
            {
                // correct profile for offset
                IList<IList<Curve>> orientedTransProfiles;
                // Uses the untrimmed profile set, so the transverse bars can reference the end
                // profiles too.
                pepareDistributionProfile(firstSet, rebarNormals, out orientedTransProfiles);

                // define transversal distributions
                Dictionary<int, List<RevitRebar>> distTransversal = defineLongitudinalRebar(m_transCurves, orientedTransProfiles, rebarNormals, m_layoutTrans, true);

                // remove duplicits
                RebarPointEqualityComparerIncId cmp = new RebarPointEqualityComparerIncId();
                // Flattens the bars together with their curve key, so Distinct with the point
                // comparer can drop bars that coincide across different curves; the first
                // occurrence keeps its key.
                List<SofPair<Int32, RevitRebar>> cleanTransRebars = distTransversal.SelectMany(it => it.Value.Select(jt => new SofPair<Int32, RevitRebar>(it.Key, jt))).Distinct(cmp).ToList();

                // group into final collection
                defsTransversal = cleanTransRebars.GroupBy(it => it.First).ToDictionary(it => it.First().First, it => it.Select(jt => jt.Second).ToList());
            }

            return new SofPair<List<RevitRebar>, Dictionary<Int32, List<RevitRebar>>>(defsParallel, defsTransversal);
        }

        private List<Rebar> interpolateAndExtendRebar(bool parallel, bool transversal, bool adjust2Solid = false)
        {
            SofPair<List<RevitRebar>, Dictionary<Int32, List<RevitRebar>>> rebPair = interpolateAndExtend(parallel, transversal);

            // Returns null, not an empty list, when no definitions were produced for either
            // direction.
            if (rebPair == null ||
                (!rebPair.First.Any() && !rebPair.Second.Any()))
                return null;

            List<RevitRebar> rebDefs = rebPair.First
                .Concat(rebPair.Second.SelectMany(it => it.Value))
                .ToList();


            List<Rebar> reinforcement = createRebarFromdefinitions(rebDefs);     
            return reinforcement;
        }

        private void pepareDistributionProfile(IList<IList<Curve>> profSet, List<XYZ> rebarNormals, out IList<IList<Curve>> offCurves)
        {
            offCurves = new List<IList<Curve>>();
            foreach (var it in profSet.Zip(rebarNormals, (cv, n) => new { cv, n }))
            {
                List<Curve> orientedProfile = orientProfileToBase(it.cv.ToList(), it.n);
                RebarPolyCurve pCrvCounter = new RebarPolyCurve(orientedProfile, it.n);
                // Moves the profile inward by half the sum of the two bar diameters plus the
                // transverse offset; for diameters 0.04 and 0.02 and an offset of 0.01, the offset
                // is 0.03 + 0.01 = 0.04.
                Double offset = 0.5 * (m_layout.BarType.BarDiameter + m_layoutTrans.BarType.BarDiameter) + m_layoutTrans.Offset;
                // A profile whose curves cannot be preprocessed is skipped, so the output can be
                // shorter than profSet.
                if (pCrvCounter.preProcessCurves(offset, true))
                {
                    List<Curve> cleanProfile = pCrvCounter.produceOffsetCurves().ToList();
                    offCurves.Add(cleanProfile);
                }
            }
        }

        private List<RebarContainer> interpolateAndExtendContainer(bool parallel, bool transversal, bool adjust2Solid = false)
        {
            SofPair<List<RevitRebar>, Dictionary<Int32, List<RevitRebar>>> rebPair = interpolateAndExtend(parallel, transversal);

            if (rebPair == null ||
                (!rebPair.First.Any() && !rebPair.Second.Any()))
                return null;

            List<RebarContainer> containerList = new List<RebarContainer>();

            // Parallel bars become containers laid along the distribution curve and use the
            // parallel layout.
            if (rebPair.First.Any())
            {
                RvtCurve rvtCurve = RvtCurve.create(m_dCurve);
                List<RebarContainer> container = createRebarContainerFromdefinitions(rebPair.First, rvtCurve, true, m_layout);
                if (container != null && container.Any())
                {
                    containerList.AddRange(container);
                }
            }

            if (rebPair.Second.Any())
            {
                foreach (var it in rebPair.Second)
                {
                    Curve transCurve;
                    // Each transverse group is laid along its own keyed curve; a key with no curve
                    // is logged and skipped.
                    if (!m_transCurves.TryGetValue(it.Key, out transCurve))
                    {
                        BrareRio.Application.Instance.logWarning("RebarInterpolator: cannot find corresponoding curve in transverse set");
                        continue;
                    }

                    List<RebarContainer> container = createRebarContainerFromdefinitions(it.Value, RvtCurve.create(transCurve), false, m_layoutTrans);
                    if (container != null && container.Any())
                    {
                        containerList.AddRange(container);
                    }
                }
            }

            // Can be an empty list if every container creation returned nothing.
            return containerList;
        }
    }
}
