/*
 * Transforms and queries the add-in's model curves (lines, three-point arcs, NURBS, and polycurves
 * made of these) using Revit XYZ and Transform values. A transform builds new curve objects and
 * maps each defining point through Transform.OfPoint, using toXYZ and toPoint3d to convert. End
 * points are read from the stored points. Derivatives first need the curve converted by
 * InfraCurveFactory.computeSofGeoCurve. When no kind is given, InfraCurveFactory.getKind supplies
 * it; the polycurve end queries pass the polycurve's own kind to the chosen sub-curve.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using SofGeo = BrareRio.Geometry;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace BrareRio.Revit.ExtensionMethods
{
    /**
     * \addtogroup BridgeCppAddin
     * @{
     */

    /// <summary>
    /// extension methods for model geometry
    /// </summary>
    public static class ModelGeometryExtensions
    {
        /// <summary>
        /// Returns a new PolyCurve with the same kind and a fresh list, so the input list is not
        /// touched and the sub-curves keep their order. Each sub-curve's kind is looked up
        /// separately rather than taken from the polycurve.
        /// </summary>
        public static brarerio.model.geometry.PolyCurve XForm(this brarerio.model.geometry.PolyCurve curve, Transform xform)
        {
            var res = new brarerio.model.geometry.PolyCurve
            {
                kind = curve.kind,
                curves = new List<brarerio.model.geometry.AnyCurve>(),
            };
            foreach (var ncurve in curve.curves)
            {
                var sub_res = ncurve.XForm(xform);
                // If a sub-curve transform returns null, the untransformed original is kept, so
                // the result still has one entry per input curve.
                res.curves.Add(sub_res ?? ncurve);
            }
            return res;
        }

        static XYZ toXYZ(this brarerio.model.geometry.Point3d pt) => new XYZ(pt.x, pt.y, pt.z);

        public static brarerio.model.geometry.AnyCurve XForm(this brarerio.model.geometry.AnyCurve cv,
            Transform xform, brarerio.model.geometry.CurveKind? kind = null)
        {
            brarerio.model.geometry.Point3d transformPoint(brarerio.model.geometry.Point3d pt) => xform.OfPoint(toXYZ(pt)).toPoint3d();

            // An explicit kind takes priority. The kind decides which member (line, arc or nurbs)
            // is read below.
            var actkind = kind ?? BrareRio.Revit.Infra.InfraCurveFactory.getKind(cv);
            switch (actkind)
            {
                case brarerio.model.geometry.CurveKind.Line_3d:
                    return new brarerio.model.geometry.AnyCurve() {
                        line = new brarerio.model.geometry.Line() {
                            kind = actkind,
                            from = transformPoint(cv.line.from),
                            to = transformPoint(cv.line.to)
                        }
                    };
                // An arc is stored as start, end and a third point, so all three points are
                // mapped.
                case brarerio.model.geometry.CurveKind.Arc_3d:
                    return new brarerio.model.geometry.AnyCurve()
                    {
                        arc = new brarerio.model.geometry.Arc()
                        {
                            kind = actkind,
                            from = transformPoint(cv.arc.from),
                            to = transformPoint(cv.arc.to),
                            third_point = transformPoint(cv.arc.third_point),
                        }
                    };
                // Degree is copied, and knots and weights go into new lists so the result shares
                // no list with the input. Only the control points are transformed.
                case brarerio.model.geometry.CurveKind.Nurb_3d:
                    return new brarerio.model.geometry.AnyCurve() {
                        nurbs = new brarerio.model.geometry.NurbsCurve()
                        {
                            kind = actkind,
                            degree = cv.nurbs.degree,
                            knots = new List<double>(cv.nurbs.knots),
                            weights = new List<double>(cv.nurbs.weights),
                            control_points = cv.nurbs.control_points.Select((pt) => transformPoint(pt)).ToList()
                        }
                    };
                // An unknown kind returns the same input object, untransformed.
                default:
                    return cv;
            }
        }

        /// <summary>
        /// Index 0 reads the start of the first sub-curve; any other index reads the end of the
        /// last one. An empty polycurve yields null.
        /// </summary>
        public static XYZ GetEndPoint(this brarerio.model.geometry.PolyCurve curve, int idx)
        {
            if(!curve.curves.Any())
            {
                return null;
            }
            brarerio.model.geometry.AnyCurve any = idx == 0 ? curve.curves.First() : curve.curves.Last();
            return any.GetEndPoint(idx, curve.kind);
        }

        /// <summary>
        /// Index 0 gives the start and any other index gives the end. For NURBS these are the first
        /// and last control points. Unknown kinds yield null.
        /// </summary>
        public static XYZ GetEndPoint(this brarerio.model.geometry.AnyCurve cv, int idx, 
            brarerio.model.geometry.CurveKind? kind = null)
        {
            var actkind = kind ?? BrareRio.Revit.Infra.InfraCurveFactory.getKind(cv);
            switch (actkind)
            {
                case brarerio.model.geometry.CurveKind.Line_3d:
                    return idx == 0 ? cv.line.from.toXYZ() : cv.line.to.toXYZ();
                case brarerio.model.geometry.CurveKind.Arc_3d:
                    return idx == 0 ? cv.arc.from.toXYZ() : cv.arc.to.toXYZ();
                case brarerio.model.geometry.CurveKind.Nurb_3d:
                    return idx == 0 ? cv.nurbs.control_points.First().toXYZ() : cv.nurbs.control_points.Last().toXYZ();
                default:
                    return null;
            }
        }

        public static Transform GetDerivativesAtEnd(this brarerio.model.geometry.PolyCurve curve, int idx)
        {
            if (!curve.curves.Any())
            {
                return null;
            }
            var any = idx == 0 ? curve.curves.First() : curve.curves.Last();
            return any.GetDerivativesAtEnd(idx, curve.kind);
        }

        public static Transform GetDerivativesAtEnd(this brarerio.model.geometry.AnyCurve cv, int idx,
            brarerio.model.geometry.CurveKind? kind = null)
        {
            // Converts in NURBS mode with parameter scaling skipped. If the conversion gives null,
            // this method returns null too.
            var crv = BrareRio.Revit.Infra.InfraCurveFactory.computeSofGeoCurve(
                cv, 
                kind, 
                BrareRio.Revit.Infra.NurbsMode.Nurbs | BrareRio.Revit.Infra.NurbsMode.SkipParameterScaling);
            if (crv == null)
            {
                return null;
            }

            // Example: idx 0 evaluates at domain().start(), while idx 1 or idx 5 evaluates at
            // domain().end().
            double s = idx == 0 ? crv.domain().start() : crv.domain().end();
            return BrareRio.Revit.Infra.InfraCurveFactory.getDerivativesAtStation(crv, s);
        }

        public static Transform GetDerivativesAtStation(this brarerio.model.geometry.AnyCurve cv, double s,
            brarerio.model.geometry.CurveKind? kind = null)
        {
            // The station s is passed unchanged, so it is read in this converted curve's
            // parameterisation, the same one whose domain GetDerivativesAtEnd uses.
            var crv = BrareRio.Revit.Infra.InfraCurveFactory.computeSofGeoCurve(
                cv,
                kind,
                BrareRio.Revit.Infra.NurbsMode.Nurbs | BrareRio.Revit.Infra.NurbsMode.SkipParameterScaling);
            if (crv == null)
            {
                return null;
            }

            return BrareRio.Revit.Infra.InfraCurveFactory.getDerivativesAtStation(crv, s);
        }

        /// <summary>
        /// Inverse of toXYZ: copies X, Y and Z into a new Point3d.
        /// </summary>
        internal static brarerio.model.geometry.Point3d toPoint3d(this XYZ pt)
        {
            return new brarerio.model.geometry.Point3d() {
                x = pt.X, y = pt.Y, z = pt.Z
            };
        }
    }

    /// @} End of Doxygen Groups
}
