/*
 * Builds loft forms in a family document from picked edges. select fills two parallel lists: the
 * curves of each picked edge's element, and the pick itself. doSomething reads only those lists,
 * so select must run first. It splits each curve set into loops, turns loop references into
 * profiles, groups the profiles across picks and makes one loft per group.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class CreateLoftFromEdges : CurveCommand
    {
        /// <summary>
        /// m_curves[i] holds the curves gathered from the element behind m_instances[i], the i-th
        /// picked edge reference.
        /// </summary>
        protected List<List<Curve>> m_curves;
        protected List<Reference> m_instances;

        protected override CurveObject getCurveType()
        {
            return CurveObject.Edge;
        }
        protected override Result select(ref string message)
        {
            // The later FamilyCreate calls need a family document, so other documents fail here
            // and the reason is appended to message.
            if (!m_revitDocument.IsFamilyDocument)
            {
                message = message + "Command only valid in Family Document";
                return Result.Failed;
            }
            m_cType = getCurveType();
            m_curve = null;

            // A cancelled pick or an empty pick fails the command before either list is created.
            var references = this.selectEdges();
            if (references == null || !references.Any())
            {
                return Result.Failed;
            }

            m_curves = new List<List<Curve>>();
            m_instances = new List<Reference>();

            foreach (var reference in references)
            {
                var familyinstance = m_revitDocument.getElement(reference);
                // ComputeReferences makes the collected curves carry the references that later
                // become loft profile members.
                Options opt = new Options()
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                    IncludeNonVisibleObjects = true
                };
                var geometryElement = familyinstance.get_Geometry(opt);
                var curveCollector = (new CurveCollector(false) { UseInstanceGeometry = false});
                curveCollector.setConvertFromSymbolToInstanceCoordinates(false);

                var crvs = curveCollector.collectGeometryObjects(geometryElement).OfType<Curve>().ToList();

                m_curves.Add(crvs);
                m_instances.Add(reference);
            }

            if (!m_curves.Any())
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        protected override void doSomething(Autodesk.Revit.DB.Curve curve)
        {
            Func<string, int> getIndex = (rep) =>
            {
                string[] split = rep.Split(':');
                if (split.Length < 3)
                    return 0;
                int idx;
                if (int.TryParse(split[split.Length - 2], out idx))
                    return idx;
                return 0;
            };

            Func<string, int, string> changeIndex = (rep, idx) => 
            {
                string[] split = rep.Split(':');
                if (split.Length < 3)
                    return rep;
                split[split.Length - 2] = idx.ToString();
                return string.Join(":", split);
            };

            // Each row belongs to one instance whose curves formed loops. Each entry pairs a flag,
            // true for the largest-area loop, with that loop's curve references.
            List<List<Tuple<bool, List<Reference>>>> newRefs = new List<List<Tuple<bool, List<Reference>>>>();
            for (int i = 0; i < m_curves.Count; ++i)
            {
                var crvs = m_curves[i];
                // Instances whose curves give no loops add no row, so newRefs can be shorter than
                // m_curves while i still indexes m_instances.
                var geos = crvs.defineCurveLoops(1e-08, 10);
                if (geos != null)
                {
                    int outlinIndex = geos.determineLargestAreaLoopIndex();
                    newRefs.Add(new List<Tuple<bool, List<Reference>>>());
                    // Three loops with the largest at index 1 give flags false, true, false. A
                    // single loop uses the picked edge reference itself as a profile flagged true.
                    if (geos.Count > 1)
                    {
                        for (int j = 0; j < geos.Count; ++j)
                        {
                            var geo = geos[j];
                            var refs = geo.Select(cv => cv.Reference).ToList();
                            var res = Tuple.Create(outlinIndex == j, refs.ToList());
                            newRefs.Last().Add(res);
                        }
                    }
                    else
                    {
                        newRefs.Last().Add(Tuple.Create(true, new List<Reference>() { m_instances[i] }));
                    }
                }
            }

            // Each group becomes one loft with its entries as profiles, in order. Groups whose
            // first flag is true come first, since true sorts above false, and that flag is passed
            // as NewLoftForm's isSolid argument.
            foreach (var intRefs in newRefs.Transpose().OrderByDescending(i => i.First().Item1))
            {
                ReferenceArrayArray referenceArrayArray = new ReferenceArrayArray();
                foreach (var rs in intRefs)
                {
                    ReferenceArray referenceArray = new ReferenceArray();
                    foreach (var r in rs.Item2)
                    {
                        // References that are null are dropped; a profile left empty is still
                        // appended.
                        if (r != null)
                            referenceArray.Append(r);
                    }
                    referenceArrayArray.Append(referenceArray);
                }

                Form loftForm = null;
                try
                {
                    var form = m_revitDocument.FamilyCreate.NewLoftForm(intRefs.First().Item1, referenceArrayArray);
                    if (loftForm == null)
                        loftForm = form;
                }
                catch (Exception ex)
                {
                    // A failed loft is logged and the remaining groups are still attempted.
                    Application.Instance.logError("Cannot create Loft Geometry from Family Instance curves: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Any exception, including the one PickObjects throws on cancel, becomes null, which
        /// select treats as failure.
        /// </summary>
        protected IList<Reference> selectEdges()
        {
            var filter = new CurveSelectionFilter(m_cType);
            IList<Reference> references = null;
            try
            {
                references = m_cType.HasFlag(CurveObject.Edge) ?
                    m_UIDocument.Selection.PickObjects(ObjectType.Edge, filter, "Select Edges") :
                    m_UIDocument.Selection.PickObjects(ObjectType.Element, filter, "Select a Curves");
            }
            catch (Exception)
            {
                references = null;
                return null;
            }
            return references;
        }
    }
}
