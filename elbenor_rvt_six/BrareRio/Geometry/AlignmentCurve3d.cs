using System;
using System.Collections.Generic;
using System.Linq;
using brarerio.model.bridge;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A road or rail alignment: a plan of lines, arcs and transitions from a start point,
    /// direction and station, with a vertical profile of grades and roundings over it. Its
    /// parameter is the plan station; the height of the profile rises against the gravity
    /// direction, which is also the local z of its frames.
    /// </summary>
    public class AlignmentCurve3d : IFCurve3d
    {
        private readonly double m_x0;
        private readonly double m_y0;
        private readonly double m_z0;
        private readonly double m_theta0;
        private readonly double m_station;
        private readonly List<PlanElement> m_elements;
        private readonly VtbRecord_Vector m_records;
        private readonly VtbCalculatedSegment_Vector m_profile;
        private readonly double m_up;
        // Start station, x, y and heading of each element.
        private readonly double[][] m_starts;

        internal AlignmentCurve3d(double x0, double y0, double z0, double theta0, double station,
            List<PlanElement> elements, IEnumerable<VtbRecord> records, int gravity)
        {
            m_x0 = x0;
            m_y0 = y0;
            m_z0 = z0;
            m_theta0 = theta0;
            m_station = station;
            m_elements = elements.ToList();
            m_records = new VtbRecord_Vector();
            m_records.AddRange(records.OrderBy(r => r.Station));
            m_profile = calculateVtbSegments(m_records);
            m_up = -Math.Sign(gravity);
            setLocalZ(new Vector3d(0, 0, Math.Sign(gravity)));

            m_starts = new double[m_elements.Count][];
            double s = station, x = x0, y = y0, th = theta0;
            for (int i = 0; i < m_elements.Count; ++i)
            {
                m_starts[i] = new[] { s, x, y, th };
                double dx, dy;
                m_elements[i].offset(th, m_elements[i].Length, out dx, out dy);
                x += dx;
                y += dy;
                th += m_elements[i].turning(m_elements[i].Length);
                s += m_elements[i].Length;
            }
        }

        public VtbRecord_Vector getVtbRecords()
        {
            var res = new VtbRecord_Vector();
            res.AddRange(m_records);
            return res;
        }

        public new AlignmentCurve3d trim(Interval intrvl)
        {
            return (AlignmentCurve3d)base.trim(intrvl);
        }

        public new AlignmentCurve3d duplicate()
        {
            return (AlignmentCurve3d)base.duplicate();
        }

        protected override Interval naturalDomain()
        {
            return new Interval(m_station, m_station + m_elements.Sum(e => e.Length));
        }

        protected override void evaluate(double t, Point3d pt, Vector3d deriv)
        {
            double x = m_x0, y = m_y0, th = m_theta0;
            if (m_elements.Any())
            {
                int i = m_elements.Count - 1;
                while (i > 0 && t < m_starts[i][0])
                {
                    --i;
                }
                var u = t - m_starts[i][0];
                double dx, dy;
                m_elements[i].offset(m_starts[i][3], u, out dx, out dy);
                x = m_starts[i][1] + dx;
                y = m_starts[i][2] + dy;
                th = m_starts[i][3] + m_elements[i].turning(u);
            }
            // Without a profile the plan lies at the height of the start point.
            double z = m_z0, dz = 0;
            var seg = findSegment(m_profile, t);
            if (seg != null)
            {
                z = m_up * seg.height(t);
                dz = m_up * seg.slope(t);
            }
            pt.set(x, y, z);
            deriv.set(Math.Cos(th), Math.Sin(th), dz);
        }

        protected override Curve3d copy()
        {
            return new AlignmentCurve3d(m_x0, m_y0, m_z0, m_theta0, m_station, m_elements, m_records, (int)(-m_up * 3));
        }

        public override Type objectType()
        {
            return Type.ArcSpline;
        }

        /// <summary>
        /// The piece of the profile at station s; before the first and after the last piece the
        /// end grades go on. Null for a profile without pieces.
        /// </summary>
        private static VtbCalculatedSegment findSegment(List<VtbCalculatedSegment> segs, double s)
        {
            if (!segs.Any())
            {
                return null;
            }
            foreach (var seg in segs)
            {
                if (s <= seg.End)
                {
                    return s < seg.Start && seg == segs.First() ? extendGrade(seg, seg.Start) : seg;
                }
            }
            return extendGrade(segs.Last(), segs.Last().End);
        }

        private static VtbCalculatedSegment extendGrade(VtbCalculatedSegment seg, double s)
        {
            return new VtbCalculatedSegment() { Start = s, End = s, H0 = seg.height(s), G0 = seg.slope(s) };
        }

        #region Vertical profile

        /// <summary>
        /// The pieces of the profile through the records (in station order): grades between the
        /// records, and at each inner record with a rounding a parabola of tangent length
        /// R |Δg| / 2, a circular arc of radius R tangent to both grades, or two parabolas over
        /// the secant lengths to the left and right (asymmetric). A single record gives a level
        /// profile.
        /// </summary>
        public static VtbCalculatedSegment_Vector calculateVtbSegments(VtbRecord_Vector records)
        {
            return calculateVtbSegments((IEnumerable<VtbRecord>)records);
        }

        private static VtbCalculatedSegment_Vector calculateVtbSegments(IEnumerable<VtbRecord> records)
        {
            var res = new VtbCalculatedSegment_Vector();
            var pts = records.OrderBy(r => r.Station).ToList();
            res.Records = pts;
            if (pts.Count == 1)
            {
                res.Add(new VtbCalculatedSegment() { Start = pts[0].Station, End = pts[0].Station, H0 = pts[0].Height });
            }
            if (pts.Count < 2)
            {
                return res;
            }
            Func<int, double> grade = i => (pts[i + 1].Height - pts[i].Height) / (pts[i + 1].Station - pts[i].Station);
            Func<int, double, double> onGrade = (i, s) => pts[i].Height + grade(i) * (s - pts[i].Station);
            double s0 = pts[0].Station;
            for (int i = 1; i < pts.Count - 1; ++i)
            {
                // A record without a rounding is a kink: the grade runs up to it.
                var round = rounding(pts[i], grade(i - 1), grade(i), i);
                res.Add(new VtbCalculatedSegment() { Start = s0, End = round.Any() ? round.First().Start : pts[i].Station, H0 = onGrade(i - 1, s0), G0 = grade(i - 1) });
                res.AddRange(round);
                s0 = round.Any() ? round.Last().End : pts[i].Station;
            }
            var last = pts.Count - 2;
            res.Add(new VtbCalculatedSegment() { Start = s0, End = pts.Last().Station, H0 = onGrade(last, s0), G0 = grade(last) });
            return res;
        }

        /// <summary>
        /// The rounding pieces at record pt between the grades g1 and g2; none when the grades
        /// are equal or the record has no rounding.
        /// </summary>
        private static List<VtbCalculatedSegment> rounding(VtbRecord pt, double g1, double g2, int pvi)
        {
            var res = new List<VtbCalculatedSegment>();
            var dg = g2 - g1;
            var r = Math.Abs(pt.Radius);
            if (Math.Abs(dg) < 1e-12)
            {
                return res;
            }
            switch (pt.CurveType)
            {
                case VerticalCurveType.AssymetricCurve:
                    {
                        double a = Math.Abs(pt.SecantLeft), b = Math.Abs(pt.SecantRight);
                        if (a < 1e-9 || b < 1e-9)
                        {
                            return res;
                        }
                        var e = a * b * dg / (2 * (a + b));
                        res.Add(new VtbCalculatedSegment() { Start = pt.Station - a, End = pt.Station, H0 = pt.Height - g1 * a, G0 = g1, C = e / (a * a), Radius = a * a / (2 * Math.Abs(e)), Pvi = pvi });
                        res.Add(new VtbCalculatedSegment() { Start = pt.Station, End = pt.Station + b, H0 = pt.Height + e, G0 = g2 - 2 * e / b, C = e / (b * b), Radius = b * b / (2 * Math.Abs(e)), Pvi = pvi });
                        return res;
                    }
                case VerticalCurveType.CircularArc:
                    {
                        if (r < 1e-9)
                        {
                            return res;
                        }
                        double a1 = Math.Atan(g1), a2 = Math.Atan(g2);
                        var t = r * Math.Tan(Math.Abs(a2 - a1) / 2);
                        var sense = Math.Sign(dg);
                        double bs = pt.Station - t * Math.Cos(a1), bh = pt.Height - t * Math.Sin(a1);
                        res.Add(new VtbCalculatedSegment()
                        {
                            Start = bs, End = pt.Station + t * Math.Cos(a2), IsCircle = true, Radius = r, Sense = sense, Pvi = pvi,
                            CenterStation = bs - sense * r * Math.Sin(a1), CenterHeight = bh + sense * r * Math.Cos(a1)
                        });
                        return res;
                    }
                default:
                    {
                        if (r < 1e-9)
                        {
                            return res;
                        }
                        var t = r * Math.Abs(dg) / 2;
                        res.Add(new VtbCalculatedSegment() { Start = pt.Station - t, End = pt.Station + t, H0 = pt.Height - g1 * t, G0 = g1, C = dg / (4 * t), Radius = r, Pvi = pvi });
                        return res;
                    }
            }
        }

        /// <summary>
        /// The intersection points of the grades, (station, height), one for each record.
        /// </summary>
        public static List<Point2d> getVtbTangentialPoints(VtbRecord_Vector records)
        {
            return records.OrderBy(r => r.Station).Select(r => new Point2d(r.Station, r.Height)).ToList();
        }

        /// <summary>
        /// For each record of the profile the largest radius whose rounding still fits between
        /// the roundings of its neighbours: 0 at the first and last record, which take no
        /// rounding, and double.MaxValue where the grades do not change or the rounding is
        /// asymmetric (set by secants, not by the radius).
        /// </summary>
        public static double_Vector calculateMaxRadii(VtbCalculatedSegment_Vector segments)
        {
            var res = new double_Vector();
            var pts = segments.Records;
            for (int i = 0; i < pts.Count; ++i)
            {
                if (i == 0 || i == pts.Count - 1)
                {
                    res.Add(0);
                    continue;
                }
                double g1 = (pts[i].Height - pts[i - 1].Height) / (pts[i].Station - pts[i - 1].Station);
                double g2 = (pts[i + 1].Height - pts[i].Height) / (pts[i + 1].Station - pts[i].Station);
                if (Math.Abs(g2 - g1) < 1e-12 || pts[i].CurveType == VerticalCurveType.AssymetricCurve)
                {
                    res.Add(double.MaxValue);
                    continue;
                }
                // The room on each side: to the neighbour, less the part its rounding takes.
                var prev = segments.Where(sg => sg.Pvi == i - 1).Select(sg => sg.End - pts[i - 1].Station).DefaultIfEmpty(0).Max();
                var next = segments.Where(sg => sg.Pvi == i + 1).Select(sg => pts[i + 1].Station - sg.Start).DefaultIfEmpty(0).Max();
                var left = Math.Max(pts[i].Station - pts[i - 1].Station - prev, 0);
                var right = Math.Max(pts[i + 1].Station - pts[i].Station - next, 0);
                if (pts[i].CurveType == VerticalCurveType.CircularArc)
                {
                    double a1 = Math.Atan(g1), a2 = Math.Atan(g2);
                    var t = Math.Min(left / Math.Cos(a1), right / Math.Cos(a2));
                    res.Add(t / Math.Tan(Math.Abs(a2 - a1) / 2));
                }
                else
                {
                    res.Add(2 * Math.Min(left, right) / Math.Abs(g2 - g1));
                }
            }
            return res;
        }

        #endregion
    }
}
