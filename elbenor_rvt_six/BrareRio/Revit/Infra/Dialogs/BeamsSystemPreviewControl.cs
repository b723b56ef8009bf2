/*
 * Draws a preview of girder spans in a Revit dialog and colours each span's curves by whether its
 * beams are exported. The public updateVisualization overloads store the latest beams and spans in
 * fields and pass them to the six-argument overload. That overload builds an axis curve and turns
 * each span into Revit curves, cached per span Id in m_curves. It then gives each curve a graphics
 * style and passes the result to updateSpans, or clears the preview when no curves remain. The
 * parameterless override replays the most specific stored input: beams first, then spans, then the
 * bare curve.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.Geometry;
using BrareRio.Revit.Geometry;

using brarerio.model.bridge;
using brarerio.model.geometry;
using PolyCurve = brarerio.model.geometry.PolyCurve;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class BeamsSystemPreviewControl : GirderSystemPreviewControl
    {
        /// <summary>
        /// Last beam dictionary passed in, keyed by span Id. Once it is set, updateVisualization()
        /// redraws through the beam path instead of the span or curve paths.
        /// </summary>
        private Dictionary<string, List<BeamInSpanItem>> m_curentBeams = null;
        private List<GraphicsStyle> m_allGraphicsStyles = null;
        private Autodesk.Revit.DB.ElementId m_graphicsStyleInvisible = null;
        /// <summary>
        /// Revit curves built per span Id. Each entry is added once and then reused, null results
        /// included, so a span whose creation returned null is skipped on later calls and not
        /// rebuilt.
        /// </summary>
        private Dictionary<string, List<Autodesk.Revit.DB.Curve>> m_curves = new Dictionary<string, List<Autodesk.Revit.DB.Curve>>();

        /// <summary>
        /// Id of the document's graphics style whose category is OST_InvisibleLines, found lazily.
        /// The style list is collected once. If no style matches, the result stays null and the
        /// cached list is searched again on each access.
        /// </summary>
        private Autodesk.Revit.DB.ElementId InvisibleGraphicsStyle
        {
            get
            {
                if (m_graphicsStyleInvisible == null)
                {
                    if (m_allGraphicsStyles == null)
                        m_allGraphicsStyles = Common.collectElements<GraphicsStyle>(Data.ActiveDocument);
                    var grapStyle = m_allGraphicsStyles.FirstOrDefault(g => g.GraphicsStyleCategory != null &&
                    ((BuiltInCategory)g.GraphicsStyleCategory.Id.IntegerValue) == BuiltInCategory.OST_InvisibleLines);

                    if (grapStyle != null)
                        m_graphicsStyleInvisible = grapStyle.Id;
                }
                return m_graphicsStyleInvisible;
            }
        }

        public override void updateVisualization()
        {
            if (m_curentBeams != null)
            {
                // The cast selects the overload that takes a SpanItem, so this redraw does not
                // filter spans that share a name.
                updateVisualization(m_curentBeams, (SpanItem)null);
            }
            else if (m_curentSpans != null)
            {
                base.updateVisualization(m_curentSpans);
            }
            else if (m_currentCurve != null)
            {
                updateVisualization(m_currentCurve.Item1,
                    m_currentCurve.Item2,
                    m_currentCurve.Item3,
                    m_currentCurve.Item4);
            }
        }

        public void updateVisualization(Dictionary<string, List<BeamInSpanItem>> beams, SpanItem topSpan = null)
        {
            // Needs a curve and spans from earlier calls. If either is missing, the beams are not
            // stored and nothing is drawn.
            if (m_currentCurve == null || m_curentSpans == null) return;

            m_curentBeams = beams;
            updateVisualization(
                    m_curentBeams,
                    m_curentSpans,
                    m_currentCurve.Item1,
                    m_currentCurve.Item2,
                    m_currentCurve.Item4,
                topSpan);
        }

        public void updateVisualization(Dictionary<string, List<BeamInSpanItem>> beams,
            IEnumerable<SpanItem> spans)
        {
            if (m_currentCurve == null) return;

            m_curentSpans = spans;
            m_curentBeams = beams;
            updateVisualization(
                    m_curentBeams,
                    m_curentSpans,
                    m_currentCurve.Item1,
                    m_currentCurve.Item2,
                    m_currentCurve.Item4,
                    null);
        }

        public void updateVisualization(
            Dictionary<string, List<BeamInSpanItem>> beams,
            IEnumerable<SpanItem> spans,
            PlanView hdata,
            ElevationView vdata,
            PolyCurve curve,
            SpanItem topSpan = null)
        {
            if (Data.ActiveDocument == null || Data.Girders == null || Data.GirderReferences == null)
                return;

            BrareRio.Geometry.Curve3d curveAxis = null;
            // Alignment data takes precedence. Otherwise the polycurve is used, starting at
            // hdata's station, or at 0.0 when hdata is null.
            if (InfraCurveFactory.hasAlignmentData(hdata))
            {
                curveAxis = InfraCurveFactory.computeSofGeoCurve(hdata, vdata);
            }
            else
            {
                curveAxis = InfraCurveFactory.computeSofGeoCurve(curve, hdata?.station ?? 0.0);
            }
            if (curveAxis == null)
            {
                clearSpans();
                return;
            }


            var geomCurves = new List<GeometryObject>();
            foreach (var span in spans)
            {
                // When several spans share topSpan's name, only the one with topSpan's Id is
                // drawn. For example, with spans A(Id 1) and A(Id 2) and topSpan A(Id 2), only Id
                // 2 is drawn.
                if (topSpan != null && span.Name == topSpan.Name && span.Id != topSpan.Id)
                    continue;

                if (!m_curves.TryGetValue(span.Id, out List<Autodesk.Revit.DB.Curve> revitCurves))
                {
                    revitCurves = GirderSystem.CreateSpan(span.RawData(),
                        curveAxis, m_data.GetGirderReferences(span.GirderSystemId),
                        m_data.GetDeformationMode());
                    m_curves[span.Id] = revitCurves;
                }

                if (revitCurves == null) continue;


                if (beams.TryGetValue(span.Id, out List<BeamInSpanItem> sofBeams))
                {
                    // Curves and beams are paired by position, and Zip stops at the shorter list,
                    // so curves beyond the beam count keep their current style. Exported beams get
                    // the girder style; the others get the invisible-lines style.
                    foreach (var tup in revitCurves.Zip(sofBeams, (cv, bm) => (cv, bm)))
                        tup.cv.SetGraphicsStyleId(tup.bm.Export ? GraphicsStyleGirder : InvisibleGraphicsStyle);
                }

                geomCurves.AddRange(revitCurves.toGeometryObjects());
            }

            if (geomCurves.Any())
                updateSpans(geomCurves);
            else
                clearSpans();
        }
    }
}
