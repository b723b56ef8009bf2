/*
 * Previews the curve tolerance by replacing the base class's red approximation with a polyline.
 * Each of the two preview arcs is sampled with a point count that scales with the mapped relative
 * tolerance, and the points are joined into one PolyCurve wrapped in CurveByParts. The base class
 * then draws it over the black base curve.
 */
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SD = System.Drawing;
using WME = System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Preview of the curve tolerance as a polygonal approximation of the sample curve.
    /// </summary>
    public class CurveToleranceControl : PrecisionSettingsControl
    {
        public CurveToleranceControl() : base() { }

        protected override void defineAppDataCurves()
        {
            // The ??= pattern computes these points only on the first call, so later slider moves
            // do not change them.
            m_pux = m_pux ?? defineUpperAppPoint();
            m_plx = m_plx ?? defineLowerAppPoint();

            var app = defineCurve();
            var curveByParts = CurveByParts.create();
            curveByParts.append(app);
            m_appCurves = curveByParts;
        }

        private IGeoCurve defineCurve()
        {
            var relTol = computeRelativeTolerance(m_data.RelativeTol);

            Autodesk.Revit.DB.Arc arc0120 = Autodesk.Revit.DB.Arc.Create(m_p0, m_p1, m_pu);
            Arc arc1240 = Arc.Create(m_p1, m_p2, m_pl);

            // Example: RelativeTol 0.5 maps to 0.1 + 0.25·e^(−1) ≈ 0.192, giving ceil(34·0.192) =
            // 7 points per arc, while RelativeTol 1.0 gives 34. The floor of 2 keeps at least two
            // points per arc at low tolerances.
            var n = System.Math.Max(2, (int)System.Math.Ceiling(m_interpolationPoints * relTol));
            var pts = GeomFunc.getPoints(arc0120, n);
            pts.AddRange(GeomFunc.getPoints(arc1240, n));

            var polyCurve = PolyCurve.create(pts);
            return polyCurve;
        }
    }
}
