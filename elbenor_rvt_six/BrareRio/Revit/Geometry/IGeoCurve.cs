using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A curve whose parameter runs from 0 at its start to 1 at its end.
    /// </summary>
    public interface IGeoCurve
    {
        bool IsBound { get; }

        IGeoCurve clone();

        IGeoCurve createTransformed(Transform xForm);

        double distance(XYZ pt);

        /// <summary>
        /// The parameter at the start (0) or the end (1).
        /// </summary>
        double getEndParameter(int idx);

        double computeNormalizedParameter(double parameter);

        /// <summary>
        /// The parameters on this curve and the points where the other curve meets it.
        /// </summary>
        List<Tuple<double, XYZ>> intersect(Curve other);

        double length();

        XYZ evaluate(double param);

        Transform computeDerivatives(double param);

        /// <summary>
        /// The parameter of the curve point nearest pt; false when there is none.
        /// </summary>
        bool project(XYZ pt, out double param);

        IList<XYZ> tessellate();

        CurveLoop toCurveLoop();
        XYZ getEndPoint(int idx);

        IGeoCurve createReversed();

        /// <summary>
        /// The part of the curve from parameter p0 to p1.
        /// </summary>
        IGeoCurve createBound(double p0, double p1);
    }
}
