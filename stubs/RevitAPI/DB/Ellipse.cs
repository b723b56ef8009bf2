// Stand-in for the Revit API: an ellipse or elliptical arc; its raw parameter is the angle from its
// X direction.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Ellipse : Curve
    {
        private readonly XYZ m_center;
        private readonly double m_radiusX;
        private readonly double m_radiusY;
        private readonly XYZ m_x;
        private readonly XYZ m_y;

        private Ellipse(XYZ center, double radiusX, double radiusY, XYZ x, XYZ y, double p0, double p1) : base(p0, p1)
        {
            m_center = center;
            m_radiusX = radiusX;
            m_radiusY = radiusY;
            m_x = x;
            m_y = y;
        }

        public XYZ Normal => m_x.CrossProduct(m_y);

        internal override XYZ evaluate(double t) => m_center + m_x * (m_radiusX * Math.Cos(t)) + m_y * (m_radiusY * Math.Sin(t));

        internal override XYZ[] derivatives(double t) => new[]
        {
            m_y * (m_radiusY * Math.Cos(t)) - m_x * (m_radiusX * Math.Sin(t)),
            -(m_x * (m_radiusX * Math.Cos(t)) + m_y * (m_radiusY * Math.Sin(t)))
        };

        /// <summary>
        /// Here the step is a fixed five degrees of parameter, so a half ellipse of π gives 36
        /// steps; Revit picks its points by its display tolerance.
        /// </summary>
        public override IList<XYZ> Tessellate() => sample(Math.Max(2, (int)Math.Ceiling((m_p1 - m_p0) / (Math.PI / 36))));

        public override Curve CreateReversed() =>
            new Ellipse(m_center, m_radiusX, m_radiusY, m_x, -m_y, -m_p1, -m_p0) { m_bound = m_bound };

        public override Curve CreateTransformed(Transform transform) =>
            new Ellipse(transform.OfPoint(m_center), m_radiusX * transform.BasisX.GetLength(), m_radiusY * transform.BasisX.GetLength(),
                transform.OfVector(m_x).Normalize(), transform.OfVector(m_y).Normalize(), m_p0, m_p1) { m_bound = m_bound };
    }
}
