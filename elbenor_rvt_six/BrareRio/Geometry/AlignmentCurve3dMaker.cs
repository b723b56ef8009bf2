using System;
using System.Collections.Generic;
using brarerio.model.bridge;

namespace BrareRio.Geometry
{
    /// <summary>
    /// Builds an AlignmentCurve3d: the start point, direction and station, then the plan
    /// elements in order, then the points of the vertical profile. A radius of 0 stands for a
    /// straight (infinite radius); a positive radius turns right (clockwise seen from above), a
    /// negative one left.
    /// </summary>
    public class AlignmentCurve3dMaker : IDisposable
    {
        private Point3d m_origin = new Point3d();
        private double m_theta;
        private double m_station;
        private readonly List<PlanElement> m_elements = new List<PlanElement>();
        private readonly List<VtbRecord> m_records = new List<VtbRecord>();

        public void set_origin(Point3d origin)
        {
            m_origin = new Point3d(origin.x(), origin.y(), origin.z());
        }

        /// <summary>
        /// The start direction in plan; its z is not used.
        /// </summary>
        public void set_origin_direction(Vector3d dir)
        {
            m_theta = Math.Atan2(dir.y(), dir.x());
        }

        public void set_station(double station)
        {
            m_station = station;
        }

        private static double curvature(double radius)
        {
            return radius == 0 ? 0 : -1.0 / radius;
        }

        private void add(PlanElement.Kind kind, double length, double r0, double r1)
        {
            m_elements.Add(new PlanElement(kind, length, curvature(r0), curvature(r1)));
        }

        public void line(double length)
        {
            add(PlanElement.Kind.Line, length, 0, 0);
        }

        public void arc(double length, double radius)
        {
            add(PlanElement.Kind.Arc, length, radius, radius);
        }

        /// <summary>
        /// Curvature linear in the length.
        /// </summary>
        public void clothoid(double length, double startRadius, double endRadius)
        {
            add(PlanElement.Kind.Clothoid, length, startRadius, endRadius);
        }

        /// <summary>
        /// Curvature along the cubic 3t² - 2t³ of the relative length t.
        /// </summary>
        public void bloss(double length, double startRadius, double endRadius)
        {
            add(PlanElement.Kind.Bloss, length, startRadius, endRadius);
        }

        /// <summary>
        /// Curvature along t - sin(2πt) / 2π of the relative length t.
        /// </summary>
        public void sinus(double length, double startRadius, double endRadius)
        {
            add(PlanElement.Kind.Sinus, length, startRadius, endRadius);
        }

        /// <summary>
        /// Curvature along (1 - cos(πt)) / 2 of the relative length t.
        /// </summary>
        public void cosinus(double length, double startRadius, double endRadius)
        {
            add(PlanElement.Kind.Cosinus, length, startRadius, endRadius);
        }

        /// <summary>
        /// A point of the vertical profile: the grades meet at the station and height, rounded
        /// there as the type says (radius, or the secant lengths for an asymmetric curve).
        /// </summary>
        public void add_elevation_point(double station, double height, double radius,
            VerticalCurveType type = VerticalCurveType.Parabola, double secantLeft = 0, double secantRight = 0)
        {
            m_records.Add(new VtbRecord()
            {
                Station = station, Height = height, Radius = radius, CurveType = type,
                SecantLeft = secantLeft, SecantRight = secantRight
            });
        }

        /// <summary>
        /// The alignment made of what was given so far. gravity names the axis along which
        /// gravity points, signed: -3 is down along Z, so heights rise along Z; 3 turns this
        /// over. Null without plan elements or for another axis.
        /// </summary>
        public AlignmentCurve3d create(int gravity)
        {
            if (m_elements.Count == 0 || Math.Abs(gravity) != 3)
            {
                return null;
            }
            return new AlignmentCurve3d(m_origin.x(), m_origin.y(), m_origin.z(), m_theta, m_station, m_elements, m_records, gravity);
        }

        public void Dispose()
        {
            m_elements.Clear();
            m_records.Clear();
        }
    }
}
