/*
 * Previews where interpolation stations fall along a sample alignment made of a line, two arcs of
 * opposite curvature and a second line. The alignment and a dense polygonal approximation of it
 * are built once from the base constructor through defineBaseCurve. Each vertex of the
 * approximation keeps its curve parameter and derivative frame. On each slider change, stations
 * closer together than a tolerance derived from RelativeTol times the curve's domain length are
 * merged, and a short transverse tick is drawn at each remaining station along the frame's BasisY.
 * createDrawingImage is overridden so each tick is drawn as its own segment.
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

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Preview of the interpolation locations along a sample alignment.
    /// </summary>
    public class InterpolationDistanceControl : PrecisionSettingsControl
    {
        /// <summary>
        /// Set by defineCurve, which runs inside the base constructor before this class's
        /// constructor body.
        /// </summary>
        Curve3d m_baseCurve;
        /// <summary>
        /// One entry per vertex of the fine polygonal approximation, holding the point, its
        /// parameter and its local frame; stays fixed after construction.
        /// </summary>
        List<CurveStation> m_aprox;

        /// <summary>
        /// Half-length of each station tick.
        /// </summary>
        double m_transLength;

        public InterpolationDistanceControl()
        {
            // m_r is already 10 from the base field initializer, so this is 1.0. Setting the
            // margin here overrides the 0.0 the base constructor writes, so the preview box is
            // widened to fit the end ticks.
            m_transLength = m_r * 0.1;
            m_boxMargin = m_transLength;
        }

        /// <summary>
        /// This is called from the base constructor, before this constructor's body runs; it works
        /// because defineCurve only needs m_r, which is set earlier by a base field initializer.
        /// </summary>
        protected override IGeoCurve defineBaseCurve() => defineCurve();

        protected override void defineAppDataCurves()
        {
            m_pux = m_pux ?? defineUpperAppPoint();
            m_plx = m_plx ?? defineLowerAppPoint();

            var interpolLocations = defineInterpolationLocations();
            var curveByParts = CurveByParts.create(interpolLocations);
            m_appCurves = curveByParts;
        }

        private IGeoCurve defineCurve()
        {
            // Length and radius shared by both arcs; the second arc uses the negated radius so it
            // turns the other way.
            var r = 11.481860640783285;      //  11.48 m
            var R = 14.40553821452013;       //  14.41 m

            // The alignment starts at (0, m_r·0.5) heading along +x at station 0, and runs a line
            // of length m_r, the two arcs, and another line of length m_r.
            var planView = new brarerio.model.bridge.PlanView(){origin = new brarerio.model.bridge.PlanViewOrigin()
                                                                         {direction = new brarerio.model.geometry.Vector2(){x = 1.0, y = 0.0},
                                                                          point     = new brarerio.model.geometry.Point2(){x = 0.0, y = m_r * 0.5} },
                                                               station = 0.0,
                                                               curves = new List<brarerio.model.bridge.PlanViewCurve>()
                                                                        {
                                                                            new brarerio.model.bridge.PlanViewCurve(){kind = brarerio.model.bridge.PlanViewCurveKind.LINE, length = m_r},
                                                                            new brarerio.model.bridge.PlanViewCurve(){kind = brarerio.model.bridge.PlanViewCurveKind.ARC, length = r, start_radius = R},
                                                                            new brarerio.model.bridge.PlanViewCurve(){kind = brarerio.model.bridge.PlanViewCurveKind.ARC, length = r, start_radius = -R},
                                                                            new brarerio.model.bridge.PlanViewCurve(){kind = brarerio.model.bridge.PlanViewCurveKind.LINE, length = m_r},
                                                                        }
                                                              };

            var curve = InfraCurveFactory.computeSofGeoCurve(planView, null);
            m_baseCurve = curve;
            // Each vertex is mapped back to its parameter on the curve and its derivative frame;
            // that frame's BasisY later gives the tick direction.
            m_aprox = curve.getPolygonalApproximation(0.001).Select((Point3d pt) =>
            {
                var t = curve.getParamAtPoint(pt);
                var psys = InfraCurveFactory.getDerivativesAtStation(curve, t, false);
                var cs = new CurveStation()
                {
                    Point = toXYZ(pt),
                    Parameter = t,
                    Psys = psys
                };
                return cs;
            }).ToList();

            // The base curve drawn in black is the polyline through these vertices, not the exact
            // alignment.
            var app = m_aprox.Select((CurveStation pt) => pt.Point).ToList();

            var polyCurve = PolyCurve.create(app);
            return polyCurve;
        }

        /// <summary>
        /// Each tick is tessellated and transformed separately into its own point list; the base
        /// version would flatten everything into one list and connect neighbouring ticks.
        /// </summary>
        protected override void createDrawingImage(List<UV> baseCurve, XformUV xForm, Autodesk.Revit.DB.Transform toXY)
        {
            //  Apply transformation matrixes
            var d3 = ((CurveByParts)this.m_appCurves).Curves.Select((Curve cv) =>
                         cv.Tessellate().Select((XYZ pt) => toXY.OfPoint(pt)).
                                         Select((XYZ pt) => xForm.apply(new UV(pt.X, pt.Y))).ToList()).ToList();

            initializeDrawingImage(baseCurve, d3);
        }

        private List<Curve> defineInterpolationLocations()
        {
            // With no approximation there are no stations, so nothing red is drawn.
            if (m_aprox == null || !m_aprox.Any())
            {
                return new List<Curve>();
            }

            var range = m_baseCurve.domain();
            // The tolerance is an absolute distance in parameter units: the magnitude of the
            // mapped relative value times the length of the curve's domain.
            var relTol = InfraCurveFactory.computeRelativeInterpolationDistance(m_data.RelativeTol);
            var tol = System.Math.Abs(relTol) * range.length();
            //  Eliminate duplicated approximations
            var endPoints = m_aprox.GroupBy((CurveStation it) => it, new CurveStationcomparer(tol)).Select((IGrouping<CurveStation, CurveStation> it) => it.ToList()).Select((List<CurveStation> it) =>
            {
                if (it.Count == 1)
                {
                    //  Nothing to do
                    return it.First();
                }

                // The start and end checks below read the group's first and last items in
                // approximation order, while the station that is kept comes from the group sorted
                // by parameter.
                var order = it.OrderBy((CurveStation i) => i.Parameter).ToList();
                //  Perturbed extremes for endpoints (already eliminated)
                if (Math.isEqual(it.First().Parameter, range.minVal(), 1.0e-4))
                {
                    return order.First();
                }
                else if (Math.isEqual(it.Last().Parameter, range.maxVal(), 1.0e-4))
                {
                    return order.Last();
                }
                else
                {
                    return order.First();
                }
            }).ToList();

            //  Creation of collection
            var ret = endPoints.Select((CurveStation pt) =>
            {
                // The tick runs from Point + BasisY·m_transLength to Point − BasisY·m_transLength,
                // so it is 2·m_transLength long (2.0 with the defaults) and centred on the
                // station.
                var line = Line.CreateBound(pt.Point + pt.Psys.BasisY * m_transLength, pt.Point - pt.Psys.BasisY * m_transLength);
                return line;
            }).ToList<Curve>();

            return ret;
        }
    }
}
