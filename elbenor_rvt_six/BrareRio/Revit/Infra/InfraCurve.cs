/*
 * Describes sampled positions along a curve and the equality rules used to deduplicate them.
 * CurveStation bundles a curve parameter with its point, two transforms and placement data. The
 * comparers look only at Parameter and C0, so stations are merged by parameter proximity alone.
 * CurveStationcomparer supplies a tolerance-grid hash that the derived comparer reuses unchanged.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using TolUtilities = BrareRio.Utils.Math;
namespace BrareRio.Revit.Infra
{
    public class CurveStation
    {
        public double Parameter;
        public Autodesk.Revit.DB.XYZ Point;
        public bool C0;
        public Autodesk.Revit.DB.Transform Csys;
        public Autodesk.Revit.DB.Transform Psys;
        public bool? PlacamentRotation;
        public PlacementId PlacamentId;
    }
    public class CurveStationcomparer : System.Collections.Generic.IEqualityComparer<CurveStation>
    {
        protected readonly double m_tol;
        public CurveStationcomparer(double tol)
        {
            m_tol = tol;
        }

        public virtual bool Equals(CurveStation a, CurveStation b)
        {
            return BrareRio.Utils.Math.isEqual(a.Parameter, b.Parameter, m_tol);
        }

        public int GetHashCode(CurveStation val)
        {
            if (val == null) return 0;
            long tmp;
            try
            {
                // Snaps the parameter to a grid of step m_tol: with tol 0.01, parameter 0.1234
                // gives 12. On overflow the error is logged and long.MaxValue is used before
                // narrowing to int.
                tmp = checked((long)System.Math.Round( val.Parameter / m_tol,0));
            }
            catch (System.OverflowException e)
            {
                BrareRio.Application.Instance.logError("CurveStationcomparer.mapToGrid() caued an overflow.", e);

                tmp = long.MaxValue;
            }
            return (int)tmp;
        }
    }
    public class ComponentStationComparer : CurveStationcomparer
    {
        private readonly double m_minDistance;
        public ComponentStationComparer(double tol, double minDistance) : base(tol) { m_minDistance = minDistance; }

        /// <summary>
        /// Parameters within m_minDistance always match. Parameters within only m_tol match unless
        /// either station has C0 set.
        /// </summary>
        public override bool Equals(CurveStation a, CurveStation b)
        {
            if (TolUtilities.isEqual(a.Parameter, b.Parameter, m_minDistance))
            {
                return true;
            }
            else if (TolUtilities.isEqual(a.Parameter, b.Parameter, m_tol))
            {
                return !(a.C0 || b.C0);
            }
            else return false;
        }
    }
}
