using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;

namespace BrareRio.Revit.Infra
{
    public partial class StructuralComponent
    {
        /// <summary>
        /// What one family parameter is written with: the family's manager, the evaluator, the
        /// station, the deformation there and the undeformed profile.
        /// </summary>
        private struct ParameterAtStation
        {
            public FamilyManager fm;
            public ParameterEvaluator evaluator;
            public double station;
            public Transform deformation;
            public ElevationSection undeformed;
        }

        /// <summary>
        /// Writes the parameter's value at the station into the current family type; with
        /// resetRefereces2Axis a parameter tied to local axes takes its stored value.
        /// </summary>
        private static void setParameterAtStation(brarerio.model.bridge.SectionParameter param, bool resetRefereces2Axis, FamilyManager fm,
            ParameterEvaluator evaluator, double station, Transform deformation, ElevationSection undeformed)
        {
            var at = new ParameterAtStation { fm = fm, evaluator = evaluator, station = station, deformation = deformation, undeformed = undeformed };
            writeParameterAtStation(param, resetRefereces2Axis, ref at);
        }

        /// <summary>
        /// The station of the curve nearest the point, with the curve's frame there; null when the
        /// point has no nearest station or the curve no frame at it.
        /// </summary>
        private static CurveStation getCurvestationAtpoint(Curve3d curve, Point3d pt)
        {
            double station = 0.0, distance = 0.0;
            if (!curve.nearest(pt, ref station, ref distance))
                return null;
            var sys = InfraCurveFactory.getDerivativesAtStation(curve, station, false);
            if (sys == null)
                return null;
            return new CurveStation { Parameter = station, Point = sys.Origin, Psys = null, Csys = sys };
        }

        private static CurveStation getCurvestationAtpoint(Curve3d curve, XYZ pt)
        {
            return getCurvestationAtpoint(curve, new Point3d(pt.X, pt.Y, pt.Z));
        }

        /// <summary>
        /// One station for stations merged as one: a placement's, when one of them is a placement;
        /// a break (C0) when one of them is a break.
        /// </summary>
        private static CurveStation stripForPlacements(List<CurveStation> merged)
        {
            return keepBreak(merged.FirstOrDefault(it => it.PlacamentId != null) ?? merged.First(), merged);
        }

        /// <summary>
        /// One station for stations at almost the same place: a smooth one, made a break (C0) when
        /// one of them is a break.
        /// </summary>
        private static CurveStation stripDiscontinuityPoints(List<CurveStation> merged)
        {
            return keepBreak(merged.FirstOrDefault(it => !it.C0) ?? merged.First(), merged);
        }

        /// <summary>The kept station is a break (C0) when one of the merged stations is.</summary>
        private static CurveStation keepBreak(CurveStation kept, List<CurveStation> merged)
        {
            kept.C0 |= merged.Any(it => it.C0);
            return kept;
        }
    }
}
