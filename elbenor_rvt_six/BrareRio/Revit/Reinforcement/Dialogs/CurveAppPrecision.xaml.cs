/*
 * Shows a settings panel for how closely curves are approximated, plus a fixed preview that draws
 * two opposite sample arcs in black and their approximation in red. CurveAppPrecisionItem holds
 * the settings (LOD, relative or absolute tolerance, in-plane option) and is the panel's
 * DataContext, though the preview reads only its LOD. The constructor and setData build the
 * approximation curves from LOD and then redraw, and a slider change repeats those two steps.
 * Redrawing projects the sample arcs to a plane, fits them into the image, and sends the
 * approximation through the same transforms so the two line up.
 */
using System.Linq;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using Math = BrareRio.Utils.Math;
using Transform = Autodesk.Revit.DB.Transform;

using Autodesk.Revit.DB;

using System.Diagnostics.CodeAnalysis;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for CurveAppPrecision.xaml
    /// </summary>
    public partial class CurveAppPrecision : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Serializable settings object. The Revit Units and the event are excluded from
        /// serialization, so after deserialization getUnits fetches the units again.
        /// </summary>
        [Serializable]
        public class CurveAppPrecisionItem : INotifyPropertyChanged
        {
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            [NonSerialized]
            private Autodesk.Revit.DB.Units m_units;
            /// <summary>
            /// Level of detail as a fraction: with 0.9 the preview approximation rises to 90% of
            /// the sample arc's height.
            /// </summary>
            private double m_lod;

            /// <summary>
            /// Stored in Revit internal length units; AbsoluteTol formats and parses it as text in
            /// the document's length units.
            /// </summary>
            private double m_absoluteTol;

            /// <summary>
            /// Public field that is also read directly; UseRel and UseAbs are two opposite views of
            /// it.
            /// </summary>
            public bool m_useRel;

            public bool m_tryInPlane;
            private double m_InPlaneTol;


            /// <summary>
            /// Units come from Application.Instance's current Revit document; the other defaults
            /// match the document constructor.
            /// </summary>
            public CurveAppPrecisionItem()
            {
                m_units = Application.Instance.RevitDocument.GetUnits();

                this.LOD = 0.9;     //newly constructed elements are created with this lod by default: = 90%

                // Default absolute tolerance of 1cm
                m_absoluteTol = BrareRio.Utils.Units.m2ft(0.01);

                m_useRel = true; // Default is rel
                this.TryInPlane = true;
                this.m_InPlaneTol = BrareRio.Utils.Units.m2ft(0.01);
            }

            public CurveAppPrecisionItem(Autodesk.Revit.DB.Document rvtDoc)
            {
                // Falls back to the application's current document when rvtDoc is null.
                m_units = rvtDoc?.GetUnits() ?? Application.Instance.RevitDocument.GetUnits();

                this.LOD = 0.9;     //newly constructed elements are created with this lod by default: = 90%

                // Default absolute tolerance of 1cm
                m_absoluteTol = BrareRio.Utils.Units.m2ft(0.01);

                m_useRel = true; // Default is rel
                this.TryInPlane = true;
                this.m_InPlaneTol = BrareRio.Utils.Units.m2ft(0.01);
            }

            /// <summary>
            /// Copies values and shares the same Units object; m_lod is set directly, so no LOD
            /// change is announced.
            /// </summary>
            public CurveAppPrecisionItem(CurveAppPrecisionItem other)
            {
                m_units = other.m_units;

                this.m_lod = other.m_lod;

                this.m_absoluteTol = other.m_absoluteTol;

                this.m_useRel = other.m_useRel;
                this.TryInPlane = other.TryInPlane;
                this.m_InPlaneTol = other.m_InPlaneTol;
            }

            private void NotifyPropertyChanged(String info)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            }

            public double LOD
            {
                get
                {
                    return m_lod;
                }
                set
                {
                    m_lod = value;
                    // Raises PropertyChanged for bindings only; the preview is redrawn by the
                    // slider handler, not by this event.
                    NotifyPropertyChanged("LOD");
                }
            }
            public double RawAbsoluteTol
            {
                get
                {
                    return m_absoluteTol;
                }
            }
            /// <summary>
            /// Text view of the absolute tolerance for binding, formatted and parsed with the
            /// document's length units.
            /// </summary>
            public string AbsoluteTol
            {
                get
                {
                    return UnitFormatUtils.Format(
                        getUnits(),
                        UnitType.UT_Length,
                        m_absoluteTol,
                        true,
                        true);
                }
                set
                {
                    double parsed;
                    // Text that fails to parse leaves the stored value unchanged, and this setter
                    // raises no PropertyChanged in either case.
                    if (UnitFormatUtils.TryParse(
                        getUnits(),
                        UnitType.UT_Length,
                        value,
                        out parsed))
                    {
                        m_absoluteTol = parsed;
                    }
                }
            }

            public bool UseRel
            {
                get
                {
                    return m_useRel;
                }
                set
                {
                    m_useRel = value;
                    // UseAbs is derived from the same field, so both names are announced.
                    NotifyPropertyChanged("UseRel");
                    NotifyPropertyChanged("UseAbs");
                }
            }

            public bool UseAbs
            {
                get
                {
                    return !this.UseRel;
                }
                set
                {
                    this.UseRel = !value;
                }
            }

            public bool TryInPlane
            {
                get
                {
                    return this.m_tryInPlane;
                }
                set
                {
                    this.m_tryInPlane = value;
                    NotifyPropertyChanged("TryInPlane");
                }
            }

            public double RawInPlaneTol
            {
                get
                {
                    return m_InPlaneTol;
                }
            }
            /// <summary>
            /// Same format-and-parse scheme as AbsoluteTol, applied to the in-plane tolerance.
            /// </summary>
            public string InPlaneTol
            {
                get
                {
                    return UnitFormatUtils.Format(
                        getUnits(),
                        UnitType.UT_Length,
                        this.m_InPlaneTol,
                        true,
                        true);
                }
                set
                {
                    double parsed;
                    if (UnitFormatUtils.TryParse(
                        getUnits(),
                        UnitType.UT_Length,
                        value,
                        out parsed))
                    {
                        m_InPlaneTol = parsed;
                    }
                }
            }

            public Autodesk.Revit.DB.Units getUnits()
            {
                // m_units is null after deserialization because it is NonSerialized; it is then
                // fetched from the current document and cached.
                if (null == m_units)
                {
                    m_units = Application.Instance.RevitDocument.GetUnits();
                }

                return m_units;
            }
        }

        /// <summary>
        /// Bound as DataContext. setData replaces it with the caller's object rather than a copy,
        /// and getData hands back that same object.
        /// </summary>
        private CurveAppPrecisionItem m_data;


        // Constants
        private static readonly double m_thickness = 1.5;
        /// <summary>
        /// Preview size in device-independent pixels. m_v can shrink in initializeDrawingImage and
        /// stays shrunk for later redraws.
        /// </summary>
        private int m_u = 300;
        private int m_v = 300;

        // precomp
        private double m_r;
        /// <summary>
        /// With m_r = 10: p0 (0,0), p1 (20,0), p2 (40,0), chord midpoints pm01 (10,0) and pm12
        /// (30,0), and arc apexes pu (10,5) above and pl (30,-5) below.
        /// </summary>
        private XYZ m_p0;
        private XYZ m_p1;
        private XYZ m_p2;
        private XYZ m_pm01;
        private XYZ m_pm12;
        private XYZ m_pu;
        private XYZ m_pl;

        /// <summary>
        /// Apexes of the approximation arcs, recomputed from LOD by defineAppDataCurves.
        /// </summary>
        private XYZ m_pux;
        private XYZ m_plx;

        private List<Curve> m_curves;
        private List<Curve> m_appCurves;

        public CurveAppPrecision()
        {
            InitializeComponent();

            m_data = new CurveAppPrecisionItem();
            DataContext = m_data;

            m_r = 10.0;
            m_p0 = XYZ.Zero;
            m_p1 = 2.0 * m_r * XYZ.BasisX;
            m_p2 = 4.0 * m_r * XYZ.BasisX;

            m_pm01 = m_r * XYZ.BasisX;
            m_pm12 = 3.0 * m_r * XYZ.BasisX;

            m_pu = 0.5 * m_r * XYZ.BasisY + m_r * XYZ.BasisX;
            m_pl = -0.5 * m_r * XYZ.BasisY + 3.0 * m_r * XYZ.BasisX;

            // Two arcs bending opposite ways form the reference S-curve that is drawn in black.
            Arc upperArc = Arc.Create(m_p0, m_p1, m_pu);
            Arc lowerArc = Arc.Create(m_p1, m_p2, m_pl);
            m_curves = new List<Curve>(2) { upperArc, lowerArc };

            // Must run before the first draw, which reads m_appCurves.
            defineAppDataCurves();

            ImageCurvePreview.Width = m_u;
            ImageCurvePreview.Height = m_v;
            initializeDrawingImage();
        }

        public void setData(CurveAppPrecisionItem other)
        {
            m_data = other;
            DataContext = m_data;

            defineAppDataCurves();

            initializeDrawingImage();
        }

        private void defineAppDataCurves()
        {
            // Each apex must be set before its curve, because the curve builders read m_pux and
            // m_plx.
            m_pux = defineUpperAppPoint();
            Curve upperCurve = defineUpperAppCurve();

            m_plx = defineLowerAppPoint();
            Curve lowerCurve = defineLowerAppCurve();

            m_appCurves = new List<Curve>(2) { upperCurve, lowerCurve };
        }

        private XYZ defineUpperAppPoint()
        {
            // Lifts the chord midpoint by LOD times the sagitta: the distance from (10,0) to
            // (10,5) is 5, and 5 × 0.9 gives the apex (10, 4.5).
            return m_pm01 + m_pm01.DistanceTo(m_pu) * m_data.LOD * XYZ.BasisY;
        }

        private Curve defineUpperAppCurve()
        {
            // Below 0.01 the apex lies almost on the chord, so the segment becomes a straight line
            // instead of a near-flat arc.
            if (m_data.LOD >= 0.01)
            {
                return Arc.Create(m_p0, m_p1, m_pux);
            }
            else
            {
                return Line.CreateBound(m_p0, m_p1);
            }
        }

        private XYZ defineLowerAppPoint()
        {
            // Mirror of the upper case, going downward: with LOD 0.9 the apex is (30, -4.5).
            return m_pm12 - m_pm12.DistanceTo(m_pl) * m_data.LOD * XYZ.BasisY;
        }

        private Curve defineLowerAppCurve()
        {
            if (m_data.LOD >= 0.01)
            {
                return Arc.Create(m_p1, m_p2, m_plx);
            }
            else
            {
                return Line.CreateBound(m_p1, m_p2);
            }
        }

        private void initializeDrawingImage()
        {
            Transform toXY;
            // Only the reference arcs define the projection and bounding box; the approximation is
            // sent through the same transforms later.
            List<UV> uvPoly = GeomFunc.projectCurves2Plane(m_curves, out toXY);

            BoundingBox2d bbox2d = new BoundingBox2d(uvPoly);
            // rotate
            if (Math.isGreater(bbox2d.Height, bbox2d.Width))
            {
                // When taller than wide, a quarter turn puts the long side along the image width.
                // The 3D transform and the 2D points are rotated together so the approximation
                // stays aligned.
                Transform toXYrotated = Transform.CreateRotation(XYZ.BasisZ, 0.5 * System.Math.PI);
                toXY = toXYrotated.Multiply(toXY);

                XformUV rot2d = XformUV.rotation(0.5 * System.Math.PI);
                uvPoly = uvPoly.Select(uv => rot2d.apply(uv)).ToList();

                bbox2d = new BoundingBox2d(uvPoly);
            }

            // define scaling coeff
            double eps = 0.95;
            // Fits the larger relative extent into 95% of the image: for a projection about 40
            // wide and 10 high, sx = 40/285 ≈ 0.140 and sy = 10/285 ≈ 0.035, so scale ≈ 7.125.
            double sx = bbox2d.Width / (m_u * eps);
            double sy = bbox2d.Height / (m_v * eps);
            double scale = 1.0 / System.Math.Max(sx, sy);

            double scaledHeight = bbox2d.Height * scale;
            // With those numbers the scaled height is about 71.25, well under the 285 available,
            // so the image height is reduced.
            if (scaledHeight < m_v * eps)
            {
                // New height is the drawing plus 5% of the current height, capped at the current
                // height: 71.25 + 15 = 86.25, truncated to 86.
                double newV = System.Math.Min(m_v, scaledHeight + m_v * 0.05);
                newV = (int)newV;

                if (!Math.isZero(newV))
                {
                    // Shrinks only when more than a pixel below the 95% mark (86 < 284 here, so
                    // m_v becomes 86). Because m_v is a field, later redraws start from the
                    // reduced height.
                    if (newV < m_v * eps - 1.0)
                    {
                        m_v = (int)newV;
                        ImageCurvePreview.Width = m_u;
                        ImageCurvePreview.Height = m_v;

                        sy = bbox2d.Height / (m_v * eps);
                    }
                }
            }

            // define the xform
            XformUV translateCenter = XformUV.translation(new UV(m_u * 0.5, m_v * 0.5));
            // The negative v scale flips the vertical axis because WPF image y points down, so up
            // in the model stays up on screen.
            XformUV invertScale = XformUV.scale(scale, -scale);
            XformUV translateCorner = XformUV.translation(-(bbox2d.center()));

            XformUV xForm = translateCenter.multiply(invertScale.multiply(translateCorner));

            // transform the uv
            List<UV> uvPolyScaled = xForm.apply(uvPoly);

            // add app
            IList<XYZ> appPolyline = CurveGeometryHelper.toPolyline(m_appCurves);
            // Approximation points go through toXY, including any quarter turn, and then the same
            // 2D transform, so they overlay the black curve; their Z is dropped.
            IList<XYZ> appXYZ = appPolyline.Select(pt => toXY.OfPoint(pt)).ToList();
            List<UV> appUVs = appXYZ.Select(pt => xForm.apply(new UV(pt.X, pt.Y))).ToList();

            initializeDrawingImage(uvPolyScaled, appUVs);
        }

        private void initializeDrawingImage(List<UV> uvPoly, List<UV> uvApp)
        {
            // Each call builds a fresh DrawingImage and replaces the Source as a whole.
            ImageCurvePreview.Source = null;

            // Create a DrawingImage as the Source.
            DrawingImage drawingImage = new DrawingImage();

            // Create a DrawingGroup.
            DrawingGroup drawingGroup = new DrawingGroup();
            drawingImage.Drawing = drawingGroup;

            // Create a drawing and draw it on the DrawingContext.
            if (uvPoly.Any())
            {
                // Reference curve in black; an empty point list adds no drawing.
                GeometryDrawing drawingGeo = new GeometryDrawing();

                drawingGeo.Pen = new Pen(Brushes.Black, m_thickness);


                GeometryGroup drawingGeo1 = GeoNet.toGeoGroup(uvPoly);

                drawingGeo.Geometry = drawingGeo1;

                drawingGroup.Children.Add(drawingGeo);
            }

            if (uvApp.Any())
            {
                // Approximation in red, added after the black drawing so it renders on top.
                GeometryDrawing drawingAppLine = new GeometryDrawing();

                drawingAppLine.Pen = new Pen(Brushes.Red, m_thickness);

                GeometryGroup drawingAppLineGeo = GeoNet.toGeoGroup(uvApp);

                drawingAppLine.Geometry = drawingAppLineGeo;

                drawingGroup.Children.Add(drawingAppLine);
            }


            ImageCurvePreview.Source = drawingImage;
        }


        public CurveAppPrecisionItem getData()
        {
            return this.m_data;
        }

        private void sliderPrec_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The approximation is rebuilt from the current LOD first, since drawing reads
            // m_appCurves.
            defineAppDataCurves();

            initializeDrawingImage();
        }
    }
}
