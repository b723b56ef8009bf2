/*
 * Turns section boundaries into serializable records and back into Revit curves and axis sections.
 * A profile stores a curve approximation of a point chain, a circle flag, a solid flag (false for
 * inner loops) and an optional transform. A profile set groups profiles in nested lists with one
 * optional shared transform. Each class exposes a fixed key string through Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

namespace BrareRio.Analysis
{
    [Serializable]
    public class SerializableProfile
    {
        private static readonly string c_profile_approximation_key = "SOF_PROFILE_APPROXIMATION";

        public static string Key { get { return c_profile_approximation_key; } }

        CurveApproximation m_boundary = null;
        SerializableTransform m_cSys = null;

        bool m_isCircle = false;
        bool m_isSolid = false;

        /// <summary>
        /// Private, so profiles can only come from the create factories.
        /// </summary>
        SerializableProfile()
        {
        }

        public static SerializableProfile create(AxisSection cs, bool innerLoop = false)
        {
            // The boundary is tessellated, so arcs are kept only as point chains; the section's
            // transform is stored so asAxisSection can restore the placement.
            var curve = CurveApproximation.create(cs.Boundary.tessellate());
            var sp = new SerializableProfile()
            {
                m_boundary = curve,
                m_isCircle = cs.isCircularSection(),
                m_isSolid = !innerLoop,
                m_cSys = new SerializableTransform(cs.Xform)
            };
            return sp;
        }

        /// <summary>
        /// No transform is stored here, so asAxisSection later builds the section without one.
        /// </summary>
        public static SerializableProfile create(IList<XYZ> pts, bool innerLoop = false, bool isCircle = false)
        {
            var curve = CurveApproximation.create(pts);
            var sp = new SerializableProfile()
            {
                m_boundary = curve,
                m_isCircle = isCircle,
                m_isSolid = !innerLoop
            };
            return sp;
        }

        public bool IsSolid { get { return m_isSolid; } }

        public bool IsCircle { get { return m_isCircle; } }

        public List<Curve> asRevitCurves()
        {
            var pc = m_boundary.asPolyCurve();
            // A circle is rebuilt as two arcs instead of the stored polyline segments.
            if (m_isCircle)
            {
                var pts = pc.Points.ToList();
                // Index of the point about halfway round, e.g. 10 points give 5; the first arc
                // runs from the first point to that point through pts[1], the second returns
                // through the next-to-last point.
                var cnt = (int)System.Math.Round(pts.Count * 0.5, 0);

                var arc0 = Arc.Create(pts.First(), pts[cnt], pts[1]);
                var arc01 = Arc.Create(pts[cnt], pts.First(), pts[pts.Count - 2]);
                return new List<Curve>() { arc0, arc01 };
            }
            return pc.Curves.ToList();
        }

        public AxisSection asAxisSection()
        {
            var crvs = asRevitCurves();
            // With no stored transform the section is built from the curves alone; otherwise the
            // stored transform is restored with 0.0 as the extra argument.
            return m_cSys == null ?
                AxisSection.CreateSection(Revit.Geometry.PolyCurve.create(crvs)) :
                AxisSection.CreateSection(Revit.Geometry.PolyCurve.create(crvs), m_cSys.asRevitTransform(), 0.0);
        }
    }

    [Serializable]
    public class SerializableProfileSet
    {
        private static readonly string c_profile_set_key = "SOF_PROFILE_SET_APPROXIMATION";

        public static string Key { get { return c_profile_set_key; } }

        public SerializableProfileSet()
        {
            Set = new List<List<SerializableProfile>>();
            XForm = null;
        }

        /// <summary>
        /// Nested lists of profiles; what each inner list groups is left to the code that fills it.
        /// </summary>
        public List<List<SerializableProfile>> Set;
        
        public SerializableTransform XForm;

        public Transform getReferenceSystem()
        {
            // Null when no reference transform was stored.
            if (XForm == null)
                return null;
            return XForm.asRevitTransform();
        }
    }
}
