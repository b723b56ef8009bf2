namespace BrareRio.Geometry
{
    /// <summary>
    /// A straight segment parametrised by its length from the start point: domain [0, length].
    /// </summary>
    public class Line3d : IFCurve3d
    {
        private readonly Point3d m_start;
        private readonly Vector3d m_dir;
        private readonly double m_length;

        private Line3d(Point3d start, Point3d end)
        {
            m_start = new Point3d(start.x(), start.y(), start.z());
            m_length = start.distanceTo(end);
            m_dir = (end - start).normalize();
        }

        /// <summary>
        /// Null when an end point is missing or both coincide.
        /// </summary>
        public static Line3d create(Point3d start, Point3d end)
        {
            if (start == null || end == null || start.distanceTo(end) < 1e-12)
            {
                return null;
            }
            return new Line3d(start, end);
        }

        protected override Interval naturalDomain()
        {
            return new Interval(0, m_length);
        }

        protected override void evaluate(double t, Point3d pt, Vector3d deriv)
        {
            pt.set(m_start + m_dir * t);
            deriv.set(m_dir);
        }

        protected override Curve3d copy()
        {
            return new Line3d(m_start, m_start + m_dir * m_length);
        }

        public override Type objectType()
        {
            return Type.Line;
        }
    }
}
