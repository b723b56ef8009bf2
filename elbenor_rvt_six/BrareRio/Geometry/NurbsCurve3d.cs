using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A NURBS curve; its parameter is the knot value, so its domain runs from the first to the
    /// last knot of the clamped knot vector.
    /// </summary>
    public class NurbsCurve3d : IFCurve3d
    {
        private readonly int m_degree;
        // Homogeneous control points: x w, y w, z w, w.
        private readonly double[][] m_cps;
        private readonly double[] m_knots;

        private NurbsCurve3d(int degree, double[][] cps, double[] knots)
        {
            m_degree = degree;
            m_cps = cps;
            m_knots = knots;
        }

        /// <summary>
        /// The curve of the given degree from nCtrl control points in data, stride doubles each:
        /// x, y, z (weight 1) or x, y, z, w. The knot vector holds nCtrl + degree + 1 values, or
        /// nCtrl + degree - 1 without the two outer ones; without knots the curve is uniform and
        /// clamped on [0, 1]. Null when the data do not fit.
        /// </summary>
        public static NurbsCurve3d create(int mode, int degree, double[] data, int stride, int nCtrl, double[] knots = null, int nKnots = 0)
        {
            return create(degree, data, stride, nCtrl, knots, nKnots, false);
        }

        /// <summary>
        /// As above; NURBS_RATIONAL_H reads x, y, z of weighted points as multiplied by the
        /// weight.
        /// </summary>
        public static NurbsCurve3d create(CurveType type, int degree, double[] data, int stride, int nCtrl, double[] knots = null, int nKnots = 0)
        {
            return create(degree, data, stride, nCtrl, knots, nKnots, type == CurveType.NURBS_RATIONAL_H);
        }

        private static NurbsCurve3d create(int degree, double[] data, int stride, int nCtrl, double[] knots, int nKnots, bool homogeneous)
        {
            if (data == null || degree < 1 || nCtrl < degree + 1 || (stride != 3 && stride != 4) || data.Length < stride * nCtrl)
            {
                return null;
            }
            var cps = new double[nCtrl][];
            for (int i = 0; i < nCtrl; ++i)
            {
                double w = stride == 4 ? data[i * stride + 3] : 1.0;
                if (w <= 0)
                {
                    return null;
                }
                double f = homogeneous ? 1.0 : w;
                cps[i] = new[] { data[i * stride] * f, data[i * stride + 1] * f, data[i * stride + 2] * f, w };
            }
            double[] kv;
            int full = nCtrl + degree + 1;
            if (knots == null || nKnots == 0)
            {
                kv = new double[full];
                for (int i = 0; i < full; ++i)
                {
                    kv[i] = Math.Min(1.0, Math.Max(0.0, (double)(i - degree) / (nCtrl - degree)));
                }
            }
            else if (nKnots == full)
            {
                kv = knots.Take(full).ToArray();
            }
            else if (nKnots == full - 2)
            {
                kv = new[] { knots[0] }.Concat(knots.Take(nKnots)).Concat(new[] { knots[nKnots - 1] }).ToArray();
            }
            else
            {
                return null;
            }
            for (int i = 1; i < kv.Length; ++i)
            {
                if (kv[i] < kv[i - 1])
                {
                    return null;
                }
            }
            if (kv[nCtrl] <= kv[degree])
            {
                return null;
            }
            return new NurbsCurve3d(degree, cps, kv);
        }

        /// <summary>
        /// A cubic curve through the points with the given derivatives at them, at the given
        /// parameters (increasing). Without derivatives they are taken from the neighbouring
        /// points; without parameters the chord lengths from 0 are used. Null for fewer than two
        /// points or parameters that do not increase.
        /// </summary>
        public static NurbsCurve3d interpolate(IList<Point3d> pts, IList<Vector3d> derivs, IList<double> parameters)
        {
            if (pts == null || pts.Count < 2)
            {
                return null;
            }
            var n = pts.Count;
            var t = new double[n];
            for (int i = 1; i < n; ++i)
            {
                t[i] = parameters != null ? parameters[i] - parameters[0] : t[i - 1] + pts[i].distanceTo(pts[i - 1]);
                if (t[i] <= t[i - 1])
                {
                    return null;
                }
            }
            var t0 = parameters != null ? parameters[0] : 0.0;
            var d = new Vector3d[n];
            for (int i = 0; i < n; ++i)
            {
                if (derivs != null && derivs[i] != null)
                {
                    d[i] = derivs[i];
                    continue;
                }
                int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, n - 1);
                d[i] = (pts[b] - pts[a]) * (1.0 / (t[b] - t[a]));
            }
            // Each span is a Bezier piece of the cubic Hermite interpolant; inner knots are
            // triple.
            var data = new List<double>();
            var knots = new List<double>() { t0, t0, t0, t0 };
            Action<Point3d> add = p => data.AddRange(new[] { p.x(), p.y(), p.z() });
            add(pts[0]);
            for (int i = 0; i + 1 < n; ++i)
            {
                var h = (t[i + 1] - t[i]) / 3.0;
                add(pts[i] + d[i] * h);
                add(pts[i + 1] - d[i + 1] * h);
                add(pts[i + 1]);
                var k = t0 + t[i + 1];
                knots.AddRange(i + 2 < n ? new[] { k, k, k } : new[] { k, k, k, k });
            }
            return create(3, data.ToArray(), 3, data.Count / 3, knots.ToArray(), knots.Count, false);
        }

        /// <summary>
        /// The curve as a NURBS: a copy when it is one, else a cubic interpolation of its
        /// polygon with its derivatives, on the same stations.
        /// </summary>
        public static NurbsCurve3d convertFrom(Curve3d curve)
        {
            if (curve == null)
            {
                return null;
            }
            if (curve is NurbsCurve3d)
            {
                return (NurbsCurve3d)curve.duplicate();
            }
            var dom = curve.domain();
            var stations = curve.getPolygonStations(dom.start(), dom.end(), 1e-4 * Math.Max(1.0, dom.length() / 100));
            var pts = new List<Point3d>();
            var derivs = new List<Vector3d>();
            foreach (var s in stations)
            {
                var pt = new Point3d();
                var d = new Vector3d();
                curve.evalRaw(s, pt, d);
                pts.Add(pt);
                derivs.Add(d);
            }
            var res = interpolate(pts, derivs, stations);
            res?.setLocalZ(curve.getLocalZ());
            return res;
        }

        public int degree()
        {
            return m_degree;
        }

        public int controlPointCount()
        {
            return m_cps.Length;
        }

        public int knotCount()
        {
            return m_knots.Length;
        }

        /// <summary>
        /// Copies the knots into knots, count at most; count is set to the number copied.
        /// </summary>
        public void getKnots(ref int count, double[] knots)
        {
            count = Math.Min(count, Math.Min(knots.Length, m_knots.Length));
            Array.Copy(m_knots, knots, count);
        }

        /// <summary>
        /// The control points (cartesian) and their weights; dim is set to 3, count to their
        /// number.
        /// </summary>
        public List<ControlPoint> getControlPointsAndWeights(ref int dim, ref int count)
        {
            dim = 3;
            count = m_cps.Length;
            return m_cps.Select(c => new ControlPoint(new Point3d(c[0] / c[3], c[1] / c[3], c[2] / c[3]), c[3])).ToList();
        }

        protected override Interval naturalDomain()
        {
            return new Interval(m_knots[m_degree], m_knots[m_cps.Length]);
        }

        protected override void evaluate(double t, Point3d pt, Vector3d deriv)
        {
            int p = m_degree, n = m_cps.Length;
            int span = p;
            while (span < n - 1 && t >= m_knots[span + 1])
            {
                ++span;
            }
            // Basis functions and their first derivatives (Cox-de Boor).
            var ndu = new double[p + 1, p + 1];
            var left = new double[p + 1];
            var right = new double[p + 1];
            ndu[0, 0] = 1.0;
            for (int j = 1; j <= p; ++j)
            {
                left[j] = t - m_knots[span + 1 - j];
                right[j] = m_knots[span + j] - t;
                double saved = 0.0;
                for (int r = 0; r < j; ++r)
                {
                    ndu[j, r] = right[r + 1] + left[j - r];
                    double temp = ndu[r, j - 1] / ndu[j, r];
                    ndu[r, j] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                ndu[j, j] = saved;
            }
            var a = new double[4];
            var da = new double[4];
            for (int r = 0; r <= p; ++r)
            {
                var cp = m_cps[span - p + r];
                var nr = ndu[r, p];
                // dN_r/dt = p (N_{r-1,p-1} / (u_{i+p} - u_i) - N_{r,p-1} / (u_{i+p+1} - u_{i+1})).
                double dn = 0;
                int i = span - p + r;
                if (r >= 1 && m_knots[i + p] > m_knots[i])
                {
                    dn += ndu[r - 1, p - 1] / (m_knots[i + p] - m_knots[i]);
                }
                if (r <= p - 1 && m_knots[i + p + 1] > m_knots[i + 1])
                {
                    dn -= ndu[r, p - 1] / (m_knots[i + p + 1] - m_knots[i + 1]);
                }
                dn *= p;
                for (int k = 0; k < 4; ++k)
                {
                    a[k] += nr * cp[k];
                    da[k] += dn * cp[k];
                }
            }
            var w = a[3];
            pt.set(a[0] / w, a[1] / w, a[2] / w);
            deriv.set((da[0] - da[3] * a[0] / w) / w, (da[1] - da[3] * a[1] / w) / w, (da[2] - da[3] * a[2] / w) / w);
        }

        protected override Curve3d copy()
        {
            return new NurbsCurve3d(m_degree, m_cps.Select(c => (double[])c.Clone()).ToArray(), (double[])m_knots.Clone());
        }

        public override Type objectType()
        {
            return Type.Nurbs;
        }
    }
}
