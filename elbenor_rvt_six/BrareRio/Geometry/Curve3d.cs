using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A curve in space parametrised by station: its domain runs from the start station to the
    /// end station. A derived curve gives the point and first derivative on its own domain; this
    /// base adds trimming, reversing and moving the curve, the evaluation modes, frames, nearest
    /// points, plane intersections, lengths and polygons.
    /// </summary>
    public abstract class Curve3d : IDisposable
    {
        /// <summary>
        /// How a parameter handed to or returned by eval, nearest and intersectWith is read.
        /// Several names stand for one meaning.
        /// </summary>
        public enum EvaluationMode
        {
            /// <summary>The station, within the domain of the curve.</summary>
            Within = 0,
            Station = Within,
            k_byParam = Within,
            kExact = Within,
            DerivativeVector = Within,
            /// <summary>The station, within the domain of the curve before it was trimmed.</summary>
            UntrimmedStation = 1,
            Alignment = UntrimmedStation,
            eByAlignment = UntrimmedStation,
            /// <summary>The station; beyond the ends the curve goes on along its end tangents.</summary>
            Extrapolation = 2,
            /// <summary>The length along the curve from its start, added to the start station.</summary>
            eByLength = 3,
            ConstDeltaDistance = eByLength,
            /// <summary>0 at the start of the domain, 1 at its end.</summary>
            eNormalized = 4,
            /// <summary>The station; nearest measures the distance in plan (X and Y only).</summary>
            Source = 5
        }

        /// <summary>
        /// The kind of a curve; an ArcSpline is a chain of lines, arcs and transitions.
        /// </summary>
        public enum Type
        {
            Line,
            Arc,
            Nurbs,
            PolyCurve,
            ArcSpline
        }

        private const double c_tol = 1e-9;
        private const int c_samples = 64;

        private Interval m_trim;
        private bool m_reversed;
        private double m_reverseSum;
        private Xform m_xform;
        private Vector3d m_localZ = new Vector3d(0, 0, -1);
        private double[] m_lengthTable;

        /// <summary>
        /// The domain of the curve as made, before any trimming.
        /// </summary>
        protected abstract Interval naturalDomain();

        /// <summary>
        /// The point and the first derivative at t of the natural domain. A t a little outside
        /// the domain is evaluated on the continuation of the end piece.
        /// </summary>
        protected abstract void evaluate(double t, Point3d pt, Vector3d deriv);

        /// <summary>
        /// A copy of the curve as made; the trimming, reversing and moving are copied by duplicate.
        /// </summary>
        protected abstract Curve3d copy();

        public abstract Type objectType();

        public virtual void Dispose() { }

        #region Domain, trimming, reversing, moving

        public Interval domain()
        {
            return m_trim ?? naturalDomain();
        }

        public double length()
        {
            var dom = domain();
            return arcLength(dom.start(), dom.end());
        }

        public Curve3d duplicate()
        {
            var res = copy();
            res.m_trim = m_trim;
            res.m_reversed = m_reversed;
            res.m_reverseSum = m_reverseSum;
            res.m_xform = m_xform;
            res.m_localZ = m_localZ;
            return res;
        }

        /// <summary>
        /// A copy that keeps the part of the curve within intrvl (the part of it inside the
        /// domain); the stations stay what they were. Null when nothing is left.
        /// </summary>
        public Curve3d trim(Interval intrvl)
        {
            var dom = domain();
            var a = Math.Max(intrvl.minVal(), dom.minVal());
            var b = Math.Min(intrvl.maxVal(), dom.maxVal());
            if (b - a <= c_tol)
            {
                return null;
            }
            var res = duplicate();
            res.m_trim = new Interval(a, b);
            res.m_lengthTable = null;
            return res;
        }

        /// <summary>
        /// The part of the curve between the two stations, as a poly curve of one member.
        /// </summary>
        public PolyCurve3d fromToParameter(double t0, double t1)
        {
            var part = trim(new Interval(t0, t1));
            if (part == null)
            {
                return null;
            }
            var res = PolyCurve3d.create();
            res.push_back(part);
            return res;
        }

        /// <summary>
        /// Turns the direction of the curve in place: the start station now lies at the old end.
        /// </summary>
        public bool reverse()
        {
            var dom = domain();
            if (m_reversed && m_trim != null)
            {
                m_trim = new Interval(m_reverseSum - dom.end(), m_reverseSum - dom.start());
            }
            else if (!m_reversed)
            {
                m_reverseSum = dom.start() + dom.end();
            }
            m_reversed = !m_reversed;
            m_lengthTable = null;
            return true;
        }

        /// <summary>
        /// Moves the curve in place by the transformation.
        /// </summary>
        public void transform(Xform xf)
        {
            if (m_xform == null)
            {
                m_xform = xf;
                return;
            }
            var res = new Xform();
            res.set(xf.ofPoint(m_xform.origin()), xf.ofVector(m_xform.x_axis()), xf.ofVector(m_xform.y_axis()), xf.ofVector(m_xform.z_axis()));
            m_xform = res;
        }

        /// <summary>
        /// The direction toward which the z axis of the frames along the curve points (the
        /// gravity direction), by default down.
        /// </summary>
        public virtual void setLocalZ(Vector3d z)
        {
            m_localZ = z.normalize();
        }

        public Vector3d getLocalZ()
        {
            return m_localZ;
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Point and first derivative at station t, t within the domain or on the end tangents
        /// beyond it.
        /// </summary>
        internal void evalRaw(double t, Point3d pt, Vector3d deriv)
        {
            evalRaw(domain(), t, pt, deriv);
        }

        /// <summary>
        /// The same on the domain dom: the curve's domain, or its natural domain for a station
        /// read before the trimming.
        /// </summary>
        private void evalRaw(Interval dom, double t, Point3d pt, Vector3d deriv)
        {
            var end = t < dom.start() ? dom.start() : t > dom.end() ? dom.end() : t;
            evaluate(m_reversed ? m_reverseSum - end : end, pt, deriv);
            if (m_reversed)
            {
                deriv.set(deriv.reverse());
            }
            if (end != t)
            {
                pt.set(pt + deriv * (t - end));
            }
            if (m_xform != null)
            {
                pt.set(m_xform.ofPoint(pt));
                deriv.set(m_xform.ofVector(deriv));
            }
        }

        /// <summary>
        /// The station that val stands for in the mode, or null when it lies outside the range
        /// the mode allows.
        /// </summary>
        private double? toStation(double val, EvaluationMode mode)
        {
            var dom = domain();
            var tol = 1e-7 * Math.Max(1.0, dom.length());
            switch (mode)
            {
                case EvaluationMode.Extrapolation:
                    return val;
                case EvaluationMode.UntrimmedStation:
                    return untrimmedDomainContains(val, tol) ? val : (double?)null;
                case EvaluationMode.eByLength:
                    var len = val - dom.start();
                    return len < -tol || len > length() + tol ? (double?)null : stationAtLength(len);
                case EvaluationMode.eNormalized:
                    return val < -1e-9 || val > 1 + 1e-9 ? (double?)null : dom.start() + val * (dom.end() - dom.start());
                default:
                    return val >= dom.start() - tol && val <= dom.end() + tol ? val : (double?)null;
            }
        }

        private bool untrimmedDomainContains(double t, double tol)
        {
            var nat = naturalDomain();
            return t >= nat.minVal() - tol && t <= nat.maxVal() + tol;
        }

        /// <summary>
        /// The value that stands for station t in the mode (the inverse of toStation).
        /// </summary>
        private double fromStation(double t, EvaluationMode mode)
        {
            var dom = domain();
            switch (mode)
            {
                case EvaluationMode.eByLength:
                    return dom.start() + arcLength(dom.start(), t);
                case EvaluationMode.eNormalized:
                    return dom.length() <= 0 ? 0 : (t - dom.start()) / (dom.end() - dom.start());
                default:
                    return t;
            }
        }

        /// <summary>
        /// An untrimmed station beyond the trimmed domain is evaluated on the curve as made.
        /// </summary>
        private void evalInMode(double t, Point3d pt, Vector3d deriv, EvaluationMode mode)
        {
            if (mode == EvaluationMode.UntrimmedStation && m_trim != null && !m_trim.contains(t))
            {
                evalRaw(naturalDomain(), t, pt, deriv);
                return;
            }
            evalRaw(t, pt, deriv);
        }

        /// <summary>
        /// The point and the unit tangent at val; false when val lies outside the range the mode
        /// allows.
        /// </summary>
        public bool eval(double val, Point3d pt, Vector3d tangent, EvaluationMode mode = EvaluationMode.Within)
        {
            var t = toStation(val, mode);
            if (t == null)
            {
                return false;
            }
            var d = new Vector3d();
            evalInMode(t.Value, pt, d, mode);
            tangent.set(d.normalize());
            return true;
        }

        /// <summary>
        /// The frame at val: the point as origin, the tangent as x axis, y = localZ x tangent and
        /// z = x x y, so z leans toward the local z direction of the curve. False when val lies
        /// outside the range the mode allows.
        /// </summary>
        public bool eval(double val, Xform frame, EvaluationMode mode = EvaluationMode.Within)
        {
            var pt = new Point3d();
            var x = new Vector3d();
            if (!eval(val, pt, x, mode))
            {
                return false;
            }
            var y = m_localZ.crossProduct(x);
            if (y.length() < 1e-9)
            {
                // A tangent along the local z: the global x axis (or y) stands in for it.
                var help = Math.Abs(x.x()) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0);
                y = help.crossProduct(x);
            }
            y = y.normalize();
            frame.set(pt, x, y, x.crossProduct(y));
            return true;
        }

        public Point3d startPoint()
        {
            var pt = new Point3d();
            evalRaw(domain().start(), pt, new Vector3d());
            return pt;
        }

        public Point3d endPoint()
        {
            var pt = new Point3d();
            evalRaw(domain().end(), pt, new Vector3d());
            return pt;
        }

        /// <summary>
        /// The first derivative with respect to the station at t (on the end tangents beyond the
        /// domain).
        /// </summary>
        public Vector3d getFirstDerivAtParam(double t)
        {
            var d = new Vector3d();
            evalRaw(t, new Point3d(), d);
            return d;
        }

        public Vector3d getFirstDerivAtPoint(Point3d pt)
        {
            return getFirstDerivAtParam(getParamAtPoint(pt));
        }

        /// <summary>
        /// The point at the given length along the curve from its start.
        /// </summary>
        public Point3d at(double len)
        {
            var pt = new Point3d();
            evalRaw(stationAtLength(len), pt, new Vector3d());
            return pt;
        }

        #endregion

        #region Lengths

        /// <summary>
        /// The length of the curve from station a to station b (negative when b lies before a).
        /// </summary>
        public double arcLength(double a, double b)
        {
            if (a == b)
            {
                return 0;
            }
            var n = Math.Max(1, (int)Math.Ceiling(Math.Abs(b - a) / Math.Max(domain().length(), 1e-12) * c_samples));
            double res = 0;
            for (int i = 0; i < n; ++i)
            {
                res += GaussLegendre.integrate(t => getFirstDerivAtParam(t).length(), a + (b - a) * i / n, a + (b - a) * (i + 1) / n);
            }
            return res;
        }

        /// <summary>
        /// The station at the given length from the start; a length table on the domain is
        /// interpolated, then refined by Newton steps.
        /// </summary>
        protected double stationAtLength(double len)
        {
            var dom = domain();
            if (m_lengthTable == null)
            {
                var table = new double[c_samples + 1];
                for (int i = 1; i <= c_samples; ++i)
                {
                    table[i] = table[i - 1] + arcLength(dom.start() + dom.length() * (i - 1) / c_samples, dom.start() + dom.length() * i / c_samples);
                }
                m_lengthTable = table;
            }
            var lt = m_lengthTable;
            if (len <= 0)
            {
                return dom.start();
            }
            if (len >= lt[c_samples])
            {
                return dom.end();
            }
            int k = 0;
            while (k < c_samples - 1 && lt[k + 1] < len)
            {
                ++k;
            }
            var seg = lt[k + 1] - lt[k];
            var t = dom.start() + dom.length() * (k + (seg > 0 ? (len - lt[k]) / seg : 0)) / c_samples;
            for (int i = 0; i < 8; ++i)
            {
                var speed = getFirstDerivAtParam(t).length();
                if (speed < 1e-12)
                {
                    break;
                }
                var dt = (len - lt[k] - arcLength(dom.start() + dom.length() * k / c_samples, t)) / speed;
                t += dt;
                if (Math.Abs(dt) < 1e-12)
                {
                    break;
                }
            }
            return Math.Min(Math.Max(t, dom.start()), dom.end());
        }

        #endregion

        #region Polygons

        /// <summary>
        /// Points along the curve from start to end whose chords keep within tol of the curve.
        /// </summary>
        public List<Point3d> getPolygonalApproximation(double tol = 1e-3)
        {
            return getPolygonalApproximation(domain(), tol);
        }

        public List<Point3d> getPolygonalApproximation(Interval intrvl, double tol)
        {
            var dom = domain();
            var a = Math.Max(intrvl.minVal(), dom.minVal());
            var b = Math.Min(intrvl.maxVal(), dom.maxVal());
            return getPolygonStations(a, b, tol).Select(t => pointAt(t)).ToList();
        }

        /// <summary>
        /// Stations from a to b: each chord is halved while its middle lies further than tol
        /// from the curve, starting from a few equal parts so no bend is skipped.
        /// </summary>
        internal List<double> getPolygonStations(double a, double b, double tol)
        {
            tol = Math.Max(tol, c_tol);
            var res = new List<double>() { a };
            if (b <= a)
            {
                return res;
            }
            const int start = 16;
            for (int i = 0; i < start; ++i)
            {
                refine(a + (b - a) * i / start, a + (b - a) * (i + 1) / start, pointAt(a + (b - a) * i / start), pointAt(a + (b - a) * (i + 1) / start), tol, 0, res);
            }
            return res;
        }

        private void refine(double t0, double t1, Point3d p0, Point3d p1, double tol, int depth, List<double> res)
        {
            var tm = 0.5 * (t0 + t1);
            var pm = pointAt(tm);
            var chordMid = p0 + (p1 - p0) * 0.5;
            if (depth < 16 && pm.distanceTo(chordMid) > tol)
            {
                refine(t0, tm, p0, pm, tol, depth + 1, res);
                refine(tm, t1, pm, p1, tol, depth + 1, res);
                return;
            }
            res.Add(t1);
        }

        private Point3d pointAt(double t)
        {
            var pt = new Point3d();
            evalRaw(t, pt, new Vector3d());
            return pt;
        }

        #endregion

        #region Nearest point and plane intersection

        /// <summary>
        /// The station (read in the mode) of the curve point nearest pt and its distance. With
        /// Source the distance is measured in plan; with Extrapolation the end tangents beyond
        /// the domain count as well. False for a curve of no extent.
        /// </summary>
        public bool nearest(Point3d pt, ref double param, ref double dist, EvaluationMode mode = EvaluationMode.Within)
        {
            var dom = domain();
            if (dom.length() <= 0)
            {
                return false;
            }
            bool plan = mode == EvaluationMode.Source;
            Func<double, double> distSq = t =>
            {
                var d = pointAt(t) - pt;
                return d.x() * d.x() + d.y() * d.y() + (plan ? 0 : d.z() * d.z());
            };
            var stations = getPolygonStations(dom.start(), dom.end(), 1e-3 * Math.Max(1.0, dom.length() / 100));
            int best = 0;
            double bestDist = distSq(stations[0]);
            for (int i = 1; i < stations.Count; ++i)
            {
                var di = distSq(stations[i]);
                if (di < bestDist)
                {
                    best = i;
                    bestDist = di;
                }
            }
            var lo = stations[Math.Max(best - 1, 0)];
            var hi = stations[Math.Min(best + 1, stations.Count - 1)];
            var t = minimize(distSq, lo, hi);
            if (mode == EvaluationMode.Extrapolation && (t <= dom.start() + c_tol || t >= dom.end() - c_tol))
            {
                // Beyond an end the foot of the perpendicular on the end tangent.
                var d = getFirstDerivAtParam(t);
                var dd = d.dot(d);
                if (dd > 0)
                {
                    var off = (pt - pointAt(t)).dot(d) / dd;
                    if ((t <= dom.start() + c_tol && off < 0) || (t >= dom.end() - c_tol && off > 0))
                    {
                        t += off;
                    }
                }
            }
            param = fromStation(t, mode);
            dist = Math.Sqrt(distSq(t));
            return true;
        }

        /// <summary>
        /// The station (read in the mode) where the curve crosses the plane, and the distance
        /// left to the plane there (0 at a crossing). Of several crossings the one nearest the
        /// origin of the plane is taken. With Extrapolation the end tangents count as well.
        /// False when the curve does not reach the plane.
        /// </summary>
        public bool intersectWith(InfinitePlane plane, ref double param, ref double other, EvaluationMode mode = EvaluationMode.Within)
        {
            var dom = domain();
            Func<double, double> f = t => plane.signedDistanceTo(pointAt(t));
            var stations = getPolygonStations(dom.start(), dom.end(), 1e-3 * Math.Max(1.0, dom.length() / 100));
            var roots = new List<double>();
            double fb = 0;
            for (int i = 0; i + 1 < stations.Count; ++i)
            {
                // The end of one chord is the start of the next: its distance is carried over.
                double a = stations[i], b = stations[i + 1], fa = i == 0 ? f(a) : fb;
                fb = f(b);
                if (fa == 0)
                {
                    roots.Add(a);
                }
                else if (fa * fb < 0)
                {
                    roots.Add(bisect(f, a, b, fa));
                }
            }
            if (f(dom.end()) == 0)
            {
                roots.Add(dom.end());
            }
            if (mode == EvaluationMode.Extrapolation)
            {
                foreach (var end in new[] { dom.start(), dom.end() })
                {
                    var d = plane.normal().dot(getFirstDerivAtParam(end));
                    if (Math.Abs(d) > 1e-12)
                    {
                        var t = end - f(end) / d;
                        if ((end == dom.start() && t < end) || (end == dom.end() && t > end))
                        {
                            roots.Add(t);
                        }
                    }
                }
            }
            if (!roots.Any())
            {
                return false;
            }
            var best = roots.OrderBy(t => pointAt(t).distanceTo(plane.origin())).First();
            param = fromStation(best, mode);
            other = Math.Abs(f(best));
            return true;
        }

        /// <summary>
        /// The station of the curve point nearest pt, within the domain.
        /// </summary>
        public double getParamAtPoint(Point3d pt)
        {
            double t = 0, d = 0;
            nearest(pt, ref t, ref d);
            return t;
        }

        private static double bisect(Func<double, double> f, double a, double b, double fa)
        {
            for (int i = 0; i < 100 && b - a > 1e-13 * Math.Max(1.0, Math.Abs(a)); ++i)
            {
                var m = 0.5 * (a + b);
                var fm = f(m);
                if (fm == 0)
                {
                    return m;
                }
                if (fa * fm < 0)
                {
                    b = m;
                }
                else
                {
                    a = m;
                    fa = fm;
                }
            }
            return 0.5 * (a + b);
        }

        /// <summary>
        /// The minimum of f on [a, b] by golden section search.
        /// </summary>
        private static double minimize(Func<double, double> f, double a, double b)
        {
            const double g = 0.6180339887498949;
            double c = b - g * (b - a), d = a + g * (b - a), fc = f(c), fd = f(d);
            for (int i = 0; i < 200 && b - a > 1e-12 * Math.Max(1.0, Math.Abs(a)); ++i)
            {
                if (fc < fd)
                {
                    b = d; d = c; fd = fc; c = b - g * (b - a); fc = f(c);
                }
                else
                {
                    a = c; c = d; fc = fd; d = a + g * (b - a); fd = f(d);
                }
            }
            var m = 0.5 * (a + b);
            return f(a) < f(m) ? (f(a) < f(b) ? a : b) : (f(m) < f(b) ? m : b);
        }

        #endregion
    }
}
