/*
 * Wraps a single Revit curve behind IGeoCurve and keeps every parameter it accepts or returns
 * normalized to 0..1. The create factory gives null for a null curve, and clone, createTransformed
 * and createReversed build their results through it. evaluate and computeDerivatives pass
 * normalized values straight to Revit, while project and intersect turn Revit's raw parameters
 * into normalized ones. createBound goes the other way and converts normalized values back to raw
 * ones.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A single Revit curve seen as an IGeoCurve through its normalized parameter.
    /// </summary>
    public class RvtCurve : IGeoCurve
    {
        private readonly Curve m_curve;

        private RvtCurve(Curve curve)
        {
            m_curve = curve;
        }

        public static RvtCurve create(Curve curve)
        {
            // A null curve gives null instead of a wrapper, so the wrapping methods pass a null
            // Revit result on as null.
            return curve == null ? null : new RvtCurve(curve);
        }

        public Curve BaseCurve { get { return m_curve; } }

        public bool IsBound { get { return m_curve.IsBound; } }

        public IGeoCurve clone()
        {
            return create(m_curve.Clone());
        }

        public IGeoCurve createTransformed(Transform xForm)
        {
            return create(m_curve.CreateTransformed(xForm));
        }

        public double distance(XYZ pt)
        {
            return m_curve.Distance(pt);
        }

        public double getEndParameter(int idx)
        {
            // Any index other than 0 gives 1.0, the end of the normalized range that evaluate
            // takes.
            return idx == 0 ? 0.0 : 1.0;
        }

        public double computeNormalizedParameter(double parameter)
        {
            return m_curve.ComputeNormalizedParameter(parameter);
        }

        public List<Tuple<double, XYZ>> intersect(Curve other)
        {
            var res = new List<Tuple<double, XYZ>>();
            IntersectionResultArray hits;
            // Only an Overlap result is read for points; any other result gives an empty list.
            if (m_curve.Intersect(other, out hits) != SetComparisonResult.Overlap || hits == null)
                return res;
            foreach (IntersectionResult hit in hits)
            {
                double param;
                // Each hit is projected back onto this curve to get a normalized parameter, and a
                // hit that fails to project is dropped.
                if (project(hit.XYZPoint, out param))
                    res.Add(Tuple.Create(param, hit.XYZPoint));
            }
            return res;
        }

        public double length()
        {
            return m_curve.Length;
        }

        public XYZ evaluate(double param)
        {
            return m_curve.Evaluate(param, true);
        }

        public Transform computeDerivatives(double param)
        {
            return m_curve.ComputeDerivatives(param, true);
        }

        public bool project(XYZ pt, out double param)
        {
            // Stays -1, outside the normalized range, when the projection fails.
            param = -1;
            var res = m_curve.Project(pt);
            if (res == null)
            {
                return false;
            }
            // Project gives a raw parameter, which is converted here so that it can be passed to
            // evaluate.
            param = m_curve.ComputeNormalizedParameter(res.Parameter);
            return true;
        }

        public IList<XYZ> tessellate()
        {
            return m_curve.Tessellate();
        }

        public CurveLoop toCurveLoop()
        {
            return CurveLoop.Create(new List<Curve>() { m_curve });
        }
        public XYZ getEndPoint(int idx)
        {
            return m_curve.GetEndPoint(idx);
        }

        public IGeoCurve createReversed()
        {
            return create(m_curve.CreateReversed());
        }

        public IGeoCurve createBound(double p0, double p1)
        {
            var part = m_curve.Clone();
            // p0 and p1 are normalized and are converted to raw values of the original curve
            // before the clone is bounded. For a curve whose raw range is 0 to 10, p0 = 0.2 and p1
            // = 0.5 bound the clone to 2..5.
            part.MakeBound(m_curve.ComputeRawParameter(p0), m_curve.ComputeRawParameter(p1));
            return create(part);
        }
    }
}
