using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Preview of an axis with the girders of its spans: the axis and its placements as the model
    /// preview draws them, the girder curves of each span in the girders shape.
    /// </summary>
    public class GirderSystemPreviewControl : ModelPreviewControl
    {
        protected GirderSystemInteractionData m_data;

        /// <summary>
        /// The spans drawn last; updateVisualization() draws them again.
        /// </summary>
        protected IEnumerable<SpanItem> m_curentSpans;

        /// <summary>
        /// The axis drawn last: plan view, elevation view, placements and the curve used when the
        /// plan view has no curves.
        /// </summary>
        protected Tuple<PlanView, ElevationView, List<Placement>, brarerio.model.geometry.PolyCurve> m_currentCurve;

        private ElementId m_graphicsStyleGirder;

        public new GirderSystemInteractionData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                base.Data = value;
                m_graphicsStyleGirder = null;
            }
        }

        /// <summary>
        /// The projection style of the girders' category.
        /// </summary>
        protected ElementId GraphicsStyleGirder
        {
            get
            {
                if (m_graphicsStyleGirder == null)
                    m_graphicsStyleGirder = Data.Girders.Category.GetGraphicsStyle(GraphicsStyleType.Projection)?.Id;
                return m_graphicsStyleGirder;
            }
        }

        public override void updateVisualization()
        {
            if (m_curentSpans != null)
                updateVisualization(m_curentSpans);
            else if (m_currentCurve != null)
                updateVisualization(m_currentCurve.Item1, m_currentCurve.Item2, m_currentCurve.Item3, m_currentCurve.Item4);
        }

        public void updateVisualization(brarerio.model.bridge.Axis axis)
        {
            updateVisualization(axis.geometry.plan_view, axis.geometry.elevation_view, axis.placements, axis.geometry.curve);
        }

        public void updateVisualization(PlanView hdata, ElevationView vdata, List<Placement> placements,
            brarerio.model.geometry.PolyCurve curve)
        {
            m_currentCurve = Tuple.Create(hdata, vdata, placements, curve);
            if (!prepare())
                return;
            drawAxis(axisCurve(), placements);
        }

        /// <summary>
        /// Draws the axis given before and the girders of the spans.
        /// </summary>
        public void updateVisualization(IEnumerable<SpanItem> spans)
        {
            m_curentSpans = spans;
            if (m_currentCurve == null || !prepare() || Data.Girders == null || Data.GirderReferences == null)
                return;
            var curveAxis = axisCurve();
            drawAxis(curveAxis, m_currentCurve.Item3);
            if (curveAxis == null)
            {
                clearSpans();
                return;
            }

            var geometry = new List<GeometryObject>();
            foreach (var span in spans)
            {
                var curves = GirderSystem.CreateSpan(span.RawData(), curveAxis,
                    m_data.GetGirderReferences(span.GirderSystemId), m_data.GetDeformationMode());
                if (curves == null)
                    continue;
                curves.ForEach(cv => cv.SetGraphicsStyleId(GraphicsStyleGirder));
                geometry.AddRange(curves);
            }

            if (geometry.Any())
                updateSpans(geometry);
            else
                clearSpans();
        }

        protected void updateSpans(List<GeometryObject> geometry)
        {
            setShape(Data.Girders, geometry);
        }

        protected void clearSpans()
        {
            setShape(Data.Girders, new List<GeometryObject>());
        }

        private BrareRio.Geometry.Curve3d axisCurve()
        {
            return InfraCurveFactory.computeSofGeoCurve(new AxisGeometry
            {
                plan_view = m_currentCurve.Item1,
                elevation_view = m_currentCurve.Item2,
                curve = m_currentCurve.Item4
            });
        }
    }
}
