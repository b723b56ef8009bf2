/*
 * A WPF control that draws a small preview: the base curve in black and its approximation in red,
 * where the approximation's shape follows the bound PrecisionSettingsData's RelativeTol. Setting
 * Data, or moving the slider, first rebuilds the approximation with defineAppDataCurves and then
 * redraws with initializeDrawingImage. Redrawing projects the base curve to the XY plane, fits its
 * bounding box into m_u × m_v pixels, and turns it a quarter turn if the box is taller than wide.
 * The same transforms are then handed to createDrawingImage, so approximation points land in the
 * same pixel space. Subclasses override defineBaseCurve, defineAppDataCurves and
 * createDrawingImage. Because defineBaseCurve is called from this constructor, a subclass's
 * override runs before the subclass's own constructor body.
 */
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SD = System.Drawing;
using SM = System.Math;
using WME = System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for PrecisionSettingsControl.xaml
    /// </summary>
    public partial class PrecisionSettingsControl : UserControl
    {
        /// <summary>
        /// Sets the scale of all preview geometry; the span from m_p0 to m_p2 is 4·m_r.
        /// </summary>
        protected readonly double m_r = 10.0;
        protected static readonly double m_thickness = 1.5;
        /// <summary>
        /// Base sample count per arc, used by CurveToleranceControl.
        /// </summary>
        protected int m_interpolationPoints = 34;

        protected PrecisionSettingsData m_data = null;
        protected XYZ m_p0 = null;
        protected XYZ m_p1 = null;
        protected XYZ m_p2 = null;
        protected XYZ m_pm01 = null;
        protected XYZ m_pm12 = null;
        protected XYZ m_pu = null;
        protected XYZ m_pl = null;

        /// <summary>
        /// Third points for the approximating arcs; the base defineAppDataCurves recomputes them on
        /// every call, while subclasses compute them only once.
        /// </summary>
        protected XYZ m_pux = null;
        protected XYZ m_plx = null;

        protected XYZ m_p0u = null;
        protected XYZ m_p2l = null;

        protected XYZ m_pmu = null;
        protected XYZ m_pml = null;

        protected IGeoCurve m_curves = null;
        protected IGeoCurve m_appCurves = null;

        /// <summary>
        /// Target image size in pixels; initializeDrawingImage may shrink m_v, and nothing in this
        /// class enlarges it again.
        /// </summary>
        protected int m_u = 300;
        protected int m_v = 300;

        protected double m_boxMargin = 0.0;

        Vector3d m_zDirection = null;

        public PrecisionSettingsControl()
        {
            InitializeComponent();
            // With m_r = 10, the points are p0 (0,0), p1 (20,0), p2 (40,0), pm01 (10,0), pm12
            // (30,0), pu (10,5) and pl (30,−5), so the base curve is an S: one arc above the axis
            // and one below.
            m_p0 = XYZ.Zero;
            m_p1 = 2.0 * m_r * XYZ.BasisX;
            m_p2 = 4.0 * m_r * XYZ.BasisX;
            m_pm01 = m_r * XYZ.BasisX;
            m_pm12 = 3.0 * m_r * XYZ.BasisX;
            m_pu = 0.5 * m_r * XYZ.BasisY + m_r * XYZ.BasisX;
            m_pl = -0.5 * m_r * XYZ.BasisY + 3.0 * m_r * XYZ.BasisX;

            m_p0u = m_p0 + 0.5 * m_r * XYZ.BasisY;
            m_p2l = m_p2 - 0.5 * m_r * XYZ.BasisY;

            m_pmu = 1.5 * m_r * XYZ.BasisX + 0.375 * m_r * XYZ.BasisY;
            m_pml = 2.5 * m_r * XYZ.BasisX - 0.375 * m_r * XYZ.BasisY;

            // Virtual call: a subclass's override runs here, before the subclass constructor body
            // has run.
            m_curves = defineBaseCurve();
            this.ImageCurvePreview.Width = m_u;
            this.ImageCurvePreview.Height = m_v;

            // Subclasses that need a margin must set it in their own constructor, which runs after
            // this line.
            m_boxMargin = 0.0;

            // Only a default object is bound here; no approximation is built, so m_appCurves stays
            // null until Data is set or the slider moves.
            m_data = new PrecisionSettingsData();
            this.DataContext = m_data;
        }

        public PrecisionSettingsData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                this.DataContext = m_data;

                // The approximation must be rebuilt before drawing, because drawing reads
                // m_appCurves.
                defineAppDataCurves();
                initializeDrawingImage();
            }
        }

        protected virtual IGeoCurve defineBaseCurve()
        {
            Autodesk.Revit.DB.Arc arc0120 = Autodesk.Revit.DB.Arc.Create(m_p0, m_p1, m_pu);
            Arc arc1240 = Arc.Create(m_p1, m_p2, m_pl);

            var polyCurve = PolyCurve.create(new List<Curve>(2) { arc0120, arc1240 });
            return polyCurve;
        }

        protected virtual void defineAppDataCurves()
        {
            m_pux = defineUpperAppPoint();
            Curve upperCurve = defineUpperAppCurve();

            m_plx = defineLowerAppPoint();
            Curve lowerCurve = defineLowerAppCurve();

            m_appCurves = CurveByParts.create(new List<Curve>(2) { upperCurve, lowerCurve });
        }

        /// <summary>
        /// Yields (10, 5·RelativeTol). At 1.0 it equals m_pu, so the approximation matches the base
        /// arc, and at 0.5 it is (10, 2.5), giving a flatter arc.
        /// </summary>
        protected XYZ defineUpperAppPoint() => m_pm01 + m_pm01.DistanceTo(m_pu) * m_data.RelativeTol * XYZ.BasisY;

        protected Curve defineUpperAppCurve()
        {
            // Below 0.01 the third point lies almost on the chord, so a straight line from m_p0 to
            // m_p1 is used instead of an arc.
            if (m_data.RelativeTol < 0.01)
            {
                return Line.CreateBound(m_p0, m_p1);
            }
            else
            {
                return Arc.Create(m_p0, m_p1, m_pux);
            }
        }

        /// <summary>
        /// Mirror of the upper point: (30, −5·RelativeTol).
        /// </summary>
        protected XYZ defineLowerAppPoint() => m_pm12 - m_pm12.DistanceTo(m_pl) * m_data.RelativeTol * XYZ.BasisY;

        protected Curve defineLowerAppCurve()
        {
            if (m_data.RelativeTol < 0.01)
            {
                return Line.CreateBound(m_p1, m_p2);
            }
            else
            {
                return Arc.Create(m_p1, m_p2, m_plx);
            }
        }

        protected virtual void initializeDrawingImage()
        {
            Autodesk.Revit.DB.Transform toXY;
            // toXY is the transform into the projection plane; it is reused below so the
            // approximation lands in the same plane as the base curve.
            var uv = GeomFunc.projectPoints2Plane(m_curves.tessellate(), XYZ.BasisZ, out toXY);
            var bbox2d = new BoundingBox2d(uv);
            // The box is grown by points offset by the margin in Y from the curve's two end
            // points, so end features such as the station ticks stay inside the image.
            if (Math.isGreater(m_boxMargin, 0.0))
            {
                var bottom = toXY.OfPoint(m_curves.getEndPoint(0)) + XYZ.BasisY * m_boxMargin;
                var top = toXY.OfPoint(m_curves.getEndPoint(1)) - XYZ.BasisY * m_boxMargin;
                bbox2d.insert(new UV(bottom.X, bottom.Y));
                bbox2d.insert(new UV(top.X, top.Y));
            }

            // When the box is taller than wide, both the projected points and toXY are turned a
            // quarter turn so the image uses its wider side. The box is then rebuilt from the
            // turned base-curve points only.
            if (Math.isGreater(bbox2d.Height, bbox2d.Width))
            {
                var t = Autodesk.Revit.DB.Transform.CreateRotation(XYZ.BasisZ, Arc3d.QUARTER_CIRCLE_RAD);
                toXY = t.Multiply(toXY);

                var rot2d = XformUV.rotation(Arc3d.QUARTER_CIRCLE_RAD);
                uv = uv.Select((UV point) => rot2d.apply(point)).ToList();
                bbox2d = new BoundingBox2d(uv);
            }

            // Example for the base S curve (about 40 × 10): scale = 285/40 ≈ 7.125, height ≈ 71
            // px, and m_v shrinks to (int)(71.25 + 15) = 86.
            var noPixMargin = 0.95;
            var scaleX = bbox2d.Width / (this.m_u * noPixMargin);
            var scaleY = bbox2d.Height / (this.m_v * noPixMargin);
            var scale = 1.0 / SM.Max(scaleX, scaleY);
            var height = bbox2d.Height * scale;
            if (height < this.m_v * noPixMargin)
            {
                var newHeight = (int)SM.Min(this.m_v, height + this.m_v * 0.05);
                // The zero check and the 1-pixel slack keep the image from collapsing or being
                // resized by rounding alone.
                if (!Math.isZero(newHeight) && newHeight < this.m_v * noPixMargin - 1.0)
                {
                    this.m_v = newHeight;
                    this.ImageCurvePreview.Width = this.m_u;
                    this.ImageCurvePreview.Height = this.m_v;
                    scaleY = bbox2d.Height / (this.m_v * noPixMargin);
                }
            }

            // Applied right to left: T0 moves the box centre to the origin, S1 scales it with y
            // flipped because screen y points down, and T1 moves it to the image centre.
            var T1 = XformUV.translation(new Autodesk.Revit.DB.UV(this.m_u * 0.5, this.m_v * 0.5));
            var S1 = XformUV.scale(scale, -scale);
            var T0 = XformUV.translation(-bbox2d.center());
            var xForm = T1.multiply(S1.multiply(T0));
            var d2 = xForm.apply(uv);

            createDrawingImage(d2, xForm, toXY);
        }

        /// <summary>
        /// Default behaviour: every approximation point goes through toXY and then xForm, and all
        /// points form one red polyline.
        /// </summary>
        protected virtual void createDrawingImage(List<UV> baseCurve, XformUV xForm, Autodesk.Revit.DB.Transform toXY)
        {
            var d3 = m_appCurves.tessellate().Select((XYZ pt) => toXY.OfPoint(pt)).
                                 Select((XYZ pt) => xForm.apply(new UV(pt.X, pt.Y))).
                                 ToList();

            initializeDrawingImage(baseCurve, d3);
        }

        protected void initializeDrawingImage(List<UV> uvPoly, List<UV> uvApp) => initializeDrawingImage(uvPoly, new List<List<UV>>(1) { uvApp });

        protected void initializeDrawingImage(List<UV> uvPoly, List<List<UV>> uvApp)
        {
            // The old source is cleared before a fresh DrawingImage is assigned.
            this.ImageCurvePreview.SetValue(Image.SourceProperty, null);

            var imageSource = new DrawingImage();
            var drawingGroup = new DrawingGroup();
            imageSource.Drawing = drawingGroup;

            // An empty list adds no drawing, so one missing layer does not block the other.
            if (uvPoly.Any())
            {
                var polyCurveDrawing = new GeometryDrawing();
                polyCurveDrawing.Pen = new Pen(Brushes.Black, m_thickness);

                var drawing0 = uvPoly.toGeoGroup();
                polyCurveDrawing.Geometry = drawing0;
                drawingGroup.Children.Add(polyCurveDrawing);
            }

            if (uvApp.Any())
            {
                var appCurveDrawing = new GeometryDrawing();
                appCurveDrawing.Pen = new Pen(Brushes.Red, m_thickness);

                var drawing1 = uvApp.toGeoGroup();
                appCurveDrawing.Geometry = drawing1;
                drawingGroup.Children.Add(appCurveDrawing);
            }

            this.ImageCurvePreview.Source = imageSource;
        }

        /// <summary>
        /// Slider handler: rebuild the approximation, then redraw, in the same order as the Data
        /// setter.
        /// </summary>
        private void sliderPrec_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            defineAppDataCurves();
            initializeDrawingImage();
        }

        /// <summary>
        /// Built on first use from the BasisZ of InfraCurveFactory.SofGeoCoordinateSystem, then
        /// cached.
        /// </summary>
        protected Vector3d ZDirection
        {
            get
            {
                if (m_zDirection == null)
                {
                    m_zDirection = new Vector3d(InfraCurveFactory.SofGeoCoordinateSystem.BasisZ.X,
                                                InfraCurveFactory.SofGeoCoordinateSystem.BasisZ.Y,
                                                InfraCurveFactory.SofGeoCoordinateSystem.BasisZ.Z);
                }

                return m_zDirection;
            }
        }

        /// <summary>
        /// Converts Revit points to Point3d and sets the arc's local Z to ZDirection so its
        /// orientation matches that coordinate system.
        /// </summary>
        protected Arc3d createArc(XYZ p0, XYZ p1, XYZ pt)
        {
            var convert = new System.Func<XYZ, Point3d>((XYZ xyz) => new Point3d(xyz.X, xyz.Y, xyz.Z));

            var arc = Arc3d.create(convert(p0), convert(p1), convert(pt));
            arc.setLocalZ(this.ZDirection);
            return arc;
        }
        protected Line3d createLine(XYZ p0, XYZ p1)
        {
            var convert = new System.Func<XYZ, Point3d>((XYZ xyz) => new Point3d(xyz.X, xyz.Y, xyz.Z));

            var line = Line3d.create(convert(p0), convert(p1));
            line.setLocalZ(this.ZDirection);
            return line;
        }

        /// <summary>
        /// Maps a slider value to a relative tolerance. Values above 0.9 give 1.0, values below 0.1
        /// pass through unchanged, and values in between follow 0.1 + 0.25·e^(1−1/r). For example,
        /// 0.1 gives about 0.10003, 0.5 gives about 0.192 and 0.9 gives about 0.324, after which
        /// the result jumps to 1.0.
        /// </summary>
        protected double computeRelativeTolerance(double relative)
        {
            var ret = relative > 0.9 ? 1.0 :
                      relative < 0.1 ? relative :
                      0.1 + 0.25 * System.Math.Exp(1.0 - 1.0 / relative);
            return ret;
        }
        protected XYZ toXYZ(Point3d pt)
        {
            return new XYZ(pt.x(), pt.y(), pt.z());
        }
    }
}
