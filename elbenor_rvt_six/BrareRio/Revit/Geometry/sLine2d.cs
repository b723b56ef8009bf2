/*
 * Gives V on the line through two UV points as a function of U, returning 0 for a vertical line.
 */
using System.Windows;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry {
    public class sLine2d {
        private UV m_startPoint;
        private UV m_endPoint;
        private double m_Slope;

        public sLine2d(UV p1, UV p2) {
            m_startPoint = p1;
            m_endPoint = p2;
            m_Slope = (p2.V - p1.V) / (p2.U - p1.U);
        }
        public double valueAt(double u) {
            if(double.IsInfinity(m_Slope)) {
                return 0;
            }
            // Example: from (0,1) to (2,5) the slope is 2, so valueAt(3) is 7.
            return m_startPoint.V + (u - m_startPoint.U) * m_Slope;
        }

    }
}
