using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Shows the preview document of its data in a Revit preview and draws into the data's shapes
    /// what the view mode asks for: the axis in plan or in 3D with a mark at each placement, or a
    /// profile over the station in the XZ plane (the elevation, a variable, an offset of a
    /// dependent axis). The station of the selected table row is marked with a cross on the line.
    /// </summary>
    public partial class ModelPreviewControl : UserControl, IPreviewControl
    {
        private const int c_samples = 200;

        private ModelInteractionData m_data;

        private PreviewControl m_preview;

        /// <summary>
        /// Draws the data given last again; updateVisualization() runs it.
        /// </summary>
        private Action m_redraw;

        /// <summary>
        /// The line drawn last, as station and point.
        /// </summary>
        private List<InfraCurveFactory.PointInCurve> m_drawn = new List<InfraCurveFactory.PointInCurve>();

        private bool m_profile;

        public ModelPreviewControl()
        {
            InitializeComponent();
        }

        public ModelInteractionData Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public virtual void updateVisualization()
        {
            if (!prepare())
                return;
            m_redraw?.Invoke();
        }

        public void updateVisualization(IxAlignmentData data)
        {
            m_redraw = () =>
            {
                var geometry = data.RawData();
                drawAxis(InfraCurveFactory.computeSofGeoCurve(geometry), data.Placements.RawData());
            };
            updateVisualization();
        }

        public void updateVisualization(IxVariablesData data)
        {
            m_redraw = () => drawProfile(data.GetCurrentVariable()?.RawData(), data.GetScaleFactor());
            updateVisualization();
        }

        public void updateVisualization(IxSecondaryAxisData data)
        {
            m_redraw = () => drawProfile(offsetOf(data.GetCurrentAxis())?.RawData(), 1.0);
            updateVisualization();
        }

        /// <summary>
        /// The row is one of the table the view mode shows: the plan curves, the elevation points
        /// or the placements.
        /// </summary>
        public void UpdateSelectedStationVisual(IxAlignmentData data, int iStation)
        {
            double? station;
            if (m_data.ViewMode.HasFlag(ModelInteractionData.Mode.Elevation))
                station = data.Vertical.Parameters.Content.ElementAtOrDefault(iStation)?.Station;
            else if (m_data.ViewMode.HasFlag(ModelInteractionData.Mode.Placements))
                station = data.Placements.Parameters.Content.ElementAtOrDefault(iStation)?.Station;
            else
                station = data.Horizontal.Parameters.Content.ElementAtOrDefault(iStation)?.GetStationValue();
            markStation(station);
        }

        public void UpdateSelectedStationVisual(IxVariablesData data, int iStation)
        {
            markStation(data.GetCurrentVariable()?.Parameters.Content.ElementAtOrDefault(iStation)?.Station);
        }

        public void UpdateSelectedStationVisual(IxSecondaryAxisData data, int iStation)
        {
            markStation(offsetOf(data.GetCurrentAxis())?.Parameters.Content.ElementAtOrDefault(iStation)?.Station);
        }

        /// <summary>
        /// Empties the shapes of the data.
        /// </summary>
        public void clearAllObjects()
        {
            if (m_data == null)
                return;
            m_drawn.Clear();
            setShape(m_data.Host, new List<GeometryObject>());
            setShape(m_data.Annotations, new List<GeometryObject>());
            setShape(m_data.AdditionalGeometry, new List<GeometryObject>());
        }

        /// <summary>
        /// Takes the preview out of this control and hands it over.
        /// </summary>
        public PreviewControl releaseCurrentPreview()
        {
            var preview = m_preview;
            PreviewGrid.Children.Clear();
            m_preview = null;
            return preview;
        }

        /// <summary>
        /// Shows the given preview, in place of the own one. Without one the own preview stays,
        /// or one of the first 3D view of the data's document is made.
        /// </summary>
        public void updateModelPreview(PreviewControl preview)
        {
            if (preview == null)
            {
                if (m_preview != null || m_data?.ActiveDocument == null)
                    return;
                var view = new FilteredElementCollector(m_data.ActiveDocument).OfClass(typeof(View3D)).OfType<View3D>().FirstOrDefault();
                if (view == null)
                    return;
                preview = new PreviewControl(m_data.ActiveDocument, view.Id);
            }
            else if (m_preview != null && m_preview != preview)
            {
                PreviewGrid.Children.Clear();
                m_preview.Dispose();
            }
            m_preview = preview;
            if (!PreviewGrid.Children.Contains(m_preview))
                PreviewGrid.Children.Add(m_preview);
        }

        /// <summary>
        /// False when the data has no document to draw into; otherwise makes sure a preview shows.
        /// </summary>
        protected bool prepare()
        {
            if (m_data?.ActiveDocument == null)
                return false;
            updateModelPreview(null);
            return true;
        }

        /// <summary>
        /// Draws the axis (its elevation over the station in the elevation mode, flattened in 2D)
        /// and a mark at each placement when placements are shown.
        /// </summary>
        protected void drawAxis(BrareRio.Geometry.Curve3d curve, List<Placement> placements)
        {
            m_profile = m_data.ViewMode.HasFlag(ModelInteractionData.Mode.Elevation);
            m_drawn = curve == null ? new List<InfraCurveFactory.PointInCurve>() : InfraCurveFactory.getPointsAtStastions(curve, stations(curve));
            m_drawn.ForEach(it => it.Point = m_profile ? new XYZ(it.Station, 0.0, it.Point.Z)
                : m_data.Mode3D ? it.Point : new XYZ(it.Point.X, it.Point.Y, 0.0));
            setShape(m_data.Host, polyline(m_drawn.Select(it => it.Point).ToList()));

            var marks = new List<GeometryObject>();
            if (m_data.ViewMode.HasFlag(ModelInteractionData.Mode.Placements) && placements != null)
                placements.ForEach(it => marks.AddRange(markAt(it.station)));
            setShape(m_data.AdditionalGeometry, marks);
            setShape(m_data.Annotations, new List<GeometryObject>());
            orientView(m_profile ? XYZ.BasisY : m_data.Mode3D ? new XYZ(1, 1, -1) : -XYZ.BasisZ);
        }

        /// <summary>
        /// Draws the points of a variable, the station along X and the scaled value along Z.
        /// </summary>
        private void drawProfile(Variable variable, double scale)
        {
            m_profile = true;
            m_drawn = variable == null ? new List<InfraCurveFactory.PointInCurve>() : InfraCurveFactory.getPointsAtStastions(variable, scale);
            m_drawn.ForEach(it => it.Point = new XYZ(it.Point.X, 0.0, it.Point.Y));
            setShape(m_data.Host, polyline(m_drawn.Select(it => it.Point).ToList()));
            setShape(m_data.AdditionalGeometry, new List<GeometryObject>());
            setShape(m_data.Annotations, new List<GeometryObject>());
            orientView(XYZ.BasisY);
        }

        private AxisVariableData offsetOf(DependentAxisData axis)
        {
            if (axis == null)
                return null;
            return m_data.ViewMode.HasFlag(ModelInteractionData.Mode.OffsetV) ? axis.VariableV : axis.VariableU;
        }

        private void markStation(double? station)
        {
            if (m_data?.ActiveDocument == null)
                return;
            setShape(m_data.Annotations, station.HasValue ? markAt(station.Value) : new List<GeometryObject>());
        }

        /// <summary>
        /// A cross at the drawn point nearest to the station, a fortieth of the drawing in size.
        /// </summary>
        private List<GeometryObject> markAt(double station)
        {
            if (!m_drawn.Any())
                return new List<GeometryObject>();
            var point = m_drawn.OrderBy(it => Math.Abs(it.Station - station)).First().Point;
            var min = new XYZ(m_drawn.Min(it => it.Point.X), m_drawn.Min(it => it.Point.Y), m_drawn.Min(it => it.Point.Z));
            var max = new XYZ(m_drawn.Max(it => it.Point.X), m_drawn.Max(it => it.Point.Y), m_drawn.Max(it => it.Point.Z));
            double size = Math.Max(min.DistanceTo(max) / 40.0, 1.0);
            var across = m_profile ? XYZ.BasisZ : XYZ.BasisY;
            var marks = polyline(new List<XYZ> { point - size * XYZ.BasisX, point + size * XYZ.BasisX });
            marks.AddRange(polyline(new List<XYZ> { point - size * across, point + size * across }));
            return marks;
        }

        /// <summary>
        /// The stations drawn: c_samples + 1 evenly over the curve's domain, its ends included.
        /// </summary>
        private static IEnumerable<double> stations(BrareRio.Geometry.Curve3d curve)
        {
            var domain = curve.domain();
            double start = domain.minVal();
            double end = domain.maxVal();
            return Enumerable.Range(0, c_samples + 1).Select(i => start + (end - start) * i / c_samples);
        }

        /// <summary>
        /// Lines between the points; points nearer than Revit's shortest curve are skipped.
        /// </summary>
        private static List<GeometryObject> polyline(List<XYZ> points)
        {
            var kept = BrareRio.Revit.Geometry.GeomFunc.preprocessAccordingRevitCurveTolerance(points, BrareRio.Revit.Geometry.GeomFunc.ShortCurveTolerance);
            return new List<GeometryObject>(BrareRio.Revit.Geometry.GeomFunc.xyzSet2curveSet(kept));
        }

        protected static void setShape(DirectShape shape, List<GeometryObject> geometry)
        {
            if (shape == null || !shape.IsValidObject)
                return;
            using (var trans = new InfraImportTransaction(shape.Document, "updateVisualization"))
            {
                trans.Start();
                shape.SetShape(geometry);
                trans.Commit();
            }
        }

        private void orientView(XYZ forward)
        {
            var view = m_preview == null ? null : m_data.ActiveDocument.GetElement(m_preview.ViewId) as View3D;
            if (view == null)
                return;
            using (var trans = new InfraImportTransaction(m_data.ActiveDocument, "orientPreview"))
            {
                trans.Start();
                view.OrientTo(forward);
                trans.Commit();
            }
            m_preview.UIView?.ZoomToFit();
        }
    }
}
