/*
 * Builds chained dimensions in a Revit view along one planar freeform curve, split where grid
 * lines cross it. A subclass first supplies the curve through SetSingleCurve: EdgeDimension merges
 * picked model edges and projects them onto the view plane, and AxisDimension takes it from a
 * bridge axis geometry. WithGrids then orders the grids by where they cut that curve, and
 * WithOffsetDistance turns an insertion point into a signed offset. Generate trims the curve
 * between consecutive grids, offsets each piece and passes it to DimensionCreationHandler. The
 * curve must be set before WithGrids and WithOffsetDistance, because both read it, and WithGrids
 * must run before Generate, which walks the grid list.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit.Infra
{
    using BrareRio.DBUtils;
    using BrareRio.Geometry;
    using BrareRio.Revit.Geometry;

    using Curve = Autodesk.Revit.DB.Curve;
    using Line = Autodesk.Revit.DB.Line;

    public abstract class FreeformDimension
    {
        /// <summary>
        /// Lets the user pick only Grid elements; AllowReference accepts every reference, so only
        /// the element test restricts the pick.
        /// </summary>
        private class GridSelectionFilter : ISelectionFilter
        {
            #region IFilter

            public bool AllowElement(Element elem)
            {
                if (elem == null)
                {
                    return false;
                }

                return elem is Grid;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }

            #endregion IFilter
        }

        protected readonly View ActiveView;

        /// <summary>
        /// Grids sorted by their parameter along the curve, with at least two entries; a null entry
        /// stands for an open end of the curve.
        /// </summary>
        private IList<Grid> m_grids;

        /// <summary>
        /// Signed distance from the curve; the sign picks the side the dimension line is placed on.
        /// </summary>
        private double m_offset;

        private Curve3d m_planarCurve;

        /// <summary>
        /// Shared tolerance, used as the Ramer-Douglas-Peucker epsilon in SimplifyPoints, as slack
        /// in the trimmed-domain check and in the curve conversion of CurveSegment.
        /// </summary>
        private const double Tol = 0.001;

        protected FreeformDimension(View view)
        {
            ActiveView = view;
        }


        /// <summary>
        /// Returns null when the pick throws, for example when the user cancels; null references
        /// are dropped before each one is resolved to a Grid.
        /// </summary>
        public static IList<Grid> PickGrids(UIDocument uiDocument)
        {
            IList<Reference> referenceList;

            try
            {
                using (var dCom = new SelectionAssistant(uiDocument))
                {
                    referenceList = dCom.PickObjects(
                        ObjectType.Element,
                        new GridSelectionFilter(),
                        InfraResources.Instance.Provider.GetString("SIX_CREATE_DIMENSION_SELECT_GRIDS"), true);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return referenceList?.Where(o => o != null)
                .Select(o => uiDocument.Document.getElement<Grid>(o))
                .ToList();
        }

        /// <summary>
        /// Grids that miss the curve or hit it at an already used parameter are dropped, and the
        /// list is then padded with nulls to two entries. With no usable grid you get [null, null]
        /// and one segment over the whole curve. With a single grid g you get [g, null] and one
        /// segment from g to the curve end. With two or more grids only the spans between them are
        /// dimensioned.
        /// </summary>
        public FreeformDimension WithGrids(IList<Grid> grids)
        {
            m_grids = new List<Grid>(OrderGridsAlongCurve(grids, m_planarCurve));
            while (m_grids.Count < 2)
            {
                m_grids.Add(null);
            }

            return this;
        }

        public FreeformDimension WithOffsetDistance(XYZ insertionPoint)
        {
            // because it is compared against the curve
            insertionPoint = new XYZ(insertionPoint.X, insertionPoint.Y, m_planarCurve.endPoint().z());

            m_offset = GetOffsetDistance(
                PointConverter.ToPoint(insertionPoint),
                m_planarCurve);
            return this;
        }

        /// <summary>
        /// Requires the curve, grids and offset to be set; returns Failed when no segment could be
        /// built.
        /// </summary>
        public Result Generate()
        {
            var segments = GetSegments(m_planarCurve).ToArray();
            return Generate(segments);
        }

        protected static IEnumerable<XYZ> SimplifyPoints(IList<XYZ> points)
        {
            return CurveGeometryHelper.RamerDouglasPeukerReduction(
                points,
                Tol);
        }

        protected void SetSingleCurve(Curve3d singleCurve)
        {
            m_planarCurve = singleCurve;
        }

        /// <summary>
        /// Builds one segment per pair of neighbouring grids. When a grid cannot be intersected
        /// with the exact curve, the segment is retried on a tessellated copy reduced with a 0.010
        /// tolerance. Pairs that still fail are skipped without error.
        /// </summary>
        private IEnumerable<CurveSegment> GetSegments(Curve3d curve3d)
        {
            var segments = new List<CurveSegment>();

            for (var i = 0; i < m_grids.Count - 1; i++)
            {
                var first = m_grids[i];
                var second = m_grids[i + 1];

                var segment = GetSegment(curve3d, first, second);

                if (segment == null)
                {
                    // Note: simplify is used to text precision / numerical error
                    var tessellate = curve3d.getPolygonalApproximation()
                                    .Select(PointConverter.ToXYZ);

                    tessellate = CurveGeometryHelper.RamerDouglasPeukerReduction(
                        tessellate.ToList(),
                        0.010);

                    var geo = InfraCurveFactory.CreateAsGeoCurve(
                        tessellate.ToList(),
                        ParametrizationMode.HorizontalProjection);

                    segment = GetSegment(geo, first, second);
                }


                if (segment != null)
                {
                    segments.Add(segment);
                }
            }

            return segments;
        }

        /// <summary>
        /// A null grid takes the matching end of the curve's domain. The two parameters are sorted
        /// so grid order does not matter. Spans shorter than ShortCurveTolerance are rejected. The
        /// parameter difference, not the trimmed curve's own measurement, becomes the segment
        /// length.
        /// </summary>
        private static CurveSegment GetSegment(Curve3d curve3d, Grid a, Grid b)
        {
            double startParam;

            if (a == null)
            {
                startParam = curve3d.domain().minVal();
            }
            else if (!TryIntersect(a, curve3d, out startParam))
            {
                return null;
            }

            double endParam;

            if (b == null)
            {
                endParam = curve3d.domain().maxVal();
            }
            else if (!TryIntersect(b, curve3d, out endParam))
            {
                return null;
            }

            var min = Math.Min(startParam, endParam);
            var max = Math.Max(startParam, endParam);

            var length = max - min;
            if (length < GeomFunc.ShortCurveTolerance)
            {
                return null;
            }

            var section = curve3d.trim(new Interval(min, max));

            // Rejects the trim when its domain comes back shorter than the requested span by more
            // than Tol, so a clipped piece is never dimensioned as if it covered the full span.
            if (section.domain().length() + Tol < length)
            {
                return null;
            }

            return new CurveSegment(section, length);
        }

        /// <summary>
        /// Each segment is offset along the in-plane normal before dimensioning. An exception on
        /// any segment is written to the console and rethrown, which stops the remaining segments.
        /// </summary>
        private Result Generate(params CurveSegment[] segments)
        {
            if (segments == null)
            {
                return Result.Failed;
            }

            if (segments.Length < 1)
            {
                return Result.Failed;
            }
            
            var handler = new DimensionCreationHandler(ActiveView);

            foreach (var segment in segments)
            {
                try
                {
                    var curve = segment.CreateOffset(ActiveView.ViewDirection, m_offset);
                    handler.Generate(curve, segment.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }

            return Result.Succeeded;
        }

        private static IEnumerable<Grid> OrderGridsAlongCurve(
            IEnumerable<Grid> grids,
            Curve3d curve)
        {
            // Keyed by grid, so a grid passed twice is kept once. DistinctBy then keeps only the
            // first grid at each intersection parameter before sorting in ascending order.
            IDictionary<Grid, double> dict = new Dictionary<Grid, double>();
            foreach (var o in grids)
            {
                if (TryIntersect(o, curve, out var p))
                {
                    dict[o] = p;
                }
            }

            return dict
                .DistinctBy(o => o.Value)
                .OrderBy(o => o.Value)
                .Select(o => o.Key);
        }

        /// <summary>
        /// Returns 0 when the nearest-point search or the evaluation fails. Otherwise the distance
        /// gets the sign of the z component of tangent × (insertion − point). Example: with tangent
        /// (1,0,0) and the insertion 2 units toward +Y, the cross product's z is +2, so the result
        /// is +distance; a point on the -Y side gives -distance.
        /// </summary>
        private static double GetOffsetDistance(Point3d insertion, Curve3d curve)
        {
            double param = 0.0;
            double distance = 0.0;

            if (!curve.nearest(insertion, ref param, ref distance))
            {
                return 0.0;
            }

            var point = Point3d.Origin;
            var derivative = new Vector3d();

            if (!curve.eval(param, point, derivative))
            {
                return 0.0;
            }

            var side = Math.Sign(
                curve.getFirstDerivAtParam(param)
                    .crossProduct(insertion - point)
                    .z());

            return side * distance;
        }

        /// <summary>
        /// Only straight grids can intersect; any other grid curve gives false with parameter -1.
        /// The plane passes through the grid origin, and its normal is the BasisY of an orthonormal
        /// system built from the grid direction.
        /// </summary>
        private static bool TryIntersect(Grid gd, Curve3d curve, out double parameter)
        {
            if (gd.Curve is Line line)
            {
                var system = GeomFunc.createOrthoNormalSystem(line.Direction);
                var plane = new InfinitePlane(
                    PointConverter.ToPoint(line.Origin),
                    PointConverter.ToVector(system.BasisY));

                double param = 0.0;
                double other = 0.0;

                if (curve.intersectWith(plane, ref param, ref other))
                {
                    parameter = param;
                    return true;
                }
            }

            parameter = -1.0;
            return false;
        }


        /// <summary>
        /// Holds one trimmed span as a Revit curve running toward +X, together with its length and
        /// whether it had to be reversed.
        /// </summary>
        private class CurveSegment
        {
            private Curve Curve { get; }

            private Curve3d Source { get; }

            public double Length { get; }


            private readonly bool m_isCurveReversed;

            public CurveSegment(Curve3d curve3d, double length)
            {
                var curve = GeomFunc.toCurve(
                    InfraCurveFactory.toGeoCurve(curve3d, true, 0.0001, 0.0005, false),
                    1e-08,
                    false,
                    Tol);

                // Reversing to run toward +X keeps text orientation consistent. The Curve3d is
                // reversed in place to match, and the flag lets CreateOffset keep the offset on
                // the side chosen against the original direction.
                if (curve.GetEndPoint(1).X < curve.GetEndPoint(0).X)
                {
                    curve = curve.CreateReversed();
                    curve3d.reverse();
                    m_isCurveReversed = true;
                }

                Curve = curve;
                Source = curve3d;

                Length = length;
            }

            /// <summary>
            /// Tessellates and simplifies the curve, then moves each point by offsetValue along the
            /// tangent rotated 90° about the view direction. The moved points are joined into one
            /// curve.
            /// </summary>
            public Curve CreateOffset(XYZ normal, double offsetValue)
            {
                if (m_isCurveReversed)
                {
                    // Reversal flips the tangent and therefore the rotated normal. Negating the
                    // offset cancels that: a curve reversed from x=10→0 to 0→10 with offset +1
                    // still lands on the original side.
                    offsetValue *= -1;
                }

                var simplifiedCoordinates = SimplifyPoints(Curve.Tessellate());

                var points = new List<XYZ>();
                foreach (var point in simplifiedCoordinates)
                {
                    // Projecting the point back onto the curve gives the parameter used to take
                    // the tangent at that point.
                    var projection = Curve.Project(point);
                    
                    var transform = Curve.ComputeDerivatives(projection.Parameter, false);
                    var tangent = transform.BasisX.Normalize();

                    var transform2 = Transform.CreateRotationAtPoint(
                        normal,
                        90 * (Math.PI / 180),
                        point);
                    var normal2 = transform2.OfVector(tangent);

                    var offset = normal2 * offsetValue;
                    points.Add(point + offset);
                }

                var polyCurve = BrareRio.Revit.Geometry.PolyCurve.create(points);
                return polyCurve.asSingleCurve();
            }
        }
    }

    public sealed class EdgeDimension : FreeformDimension
    {
        public EdgeDimension(View view)
            : base(view)
        {
        }

        /// <summary>
        /// Returns null when nothing usable was picked, otherwise the picked edges as a list.
        /// </summary>
        public static List<PlacementEdge> PickEdges(UIDocument uiDocument)
        {
            var edges = SelectEdge(uiDocument);

            return edges?.ToList();
        }

        private static IEnumerable<PlacementEdge> SelectEdge(UIDocument uiDocument)
        {
            IList<Reference> refList;
            try
            {
                using (var dCom = new SelectionAssistant(uiDocument))
                {
                    refList = dCom.PickObjects(
                        ObjectType.Edge,
                        new EdgeSelectionFilter(),
                        InfraResources.Instance.Provider.GetString("SIX_CREATE_COMPONENT_SELECT_EDGES"),
                        bAllowMixedSelection: true);
                }
            }
            catch (Exception)
            {
                return null;
            }

            // A cancelled or empty pick yields null rather than an empty list.
            if (refList == null
                || refList.Any() == false)
            {
                return null;
            }

            var edgeList = new List<PlacementEdge>();
            foreach (var reference in refList)
            {
                var element = uiDocument.Document.getElement(reference);
                if (element == null)
                {
                    // If any single reference cannot be resolved to an element, the whole
                    // selection is discarded.
                    return null;
                }

                var edgeItem = new PlacementEdge
                {
                    Element = element,
                    Xform = element is FamilyInstance familyInstance
                        ? familyInstance.GetTotalTransform()
                        : Transform.Identity,
                    Edg = element.GetGeometryObjectFromReference(reference) as Edge
                };

                if (edgeItem.IsValid)
                {
                    edgeList.Add(edgeItem);
                }
            }

            if (edgeList.Count != 0)
            {
                return edgeList;
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of this when no edges are given or they cannot be merged into one
        /// curve. In that case the stored curve is left unchanged, so callers must check the result
        /// before chaining.
        /// </summary>
        public EdgeDimension WithEdges(params PlacementEdge[] edges)
        {
            if (edges == null
                || edges.Length == 0)
            {
                return null;
            }

            var ids = edges
                .Select(o => o.Edg.AsCurve().CreateTransformed(o.Xform))
                .ToList();

            var singleCurve = ToSingleCurve(ids);
            if (singleCurve == null)
            {
                return null;
            }

            SetSingleCurve(singleCurve);

            return this;
        }

        /// <summary>
        /// Reverses the curve when its tangent at the start points toward -X, so the merged curve
        /// starts out heading toward +X.
        /// </summary>
        private static Curve HandleDirection(Curve curve)
        {
            var xDirection = curve.ComputeDerivatives(0, true).BasisX.X;
            if (xDirection < 0)
            {
                curve = curve.CreateReversed();
            }

            return curve;
        }

        /// <summary>
        /// Joins the curves directly first. If that fails, it closes gaps up to 0.0001 with
        /// makeContiguous and builds a CurveByParts; it returns null when either step fails.
        /// </summary>
        private static PolyCurve CreateContiguousCurve(List<Curve> curves)
        {
            var polyCurve = PolyCurve.create(curves);
            if (polyCurve == null)
            {
                curves = CurveGeometryHelper.makeContiguous(curves, 0.0001)?.ToList();
                if (curves == null)
                {
                    return null;
                }

                polyCurve = CurveByParts.create(curves);
                if (polyCurve == null)
                {
                    return null;
                }
            }

            return polyCurve;
        }

        /// <summary>
        /// Projects onto the plane through the view origin whose normal is the view direction, so
        /// the curve lies in the view.
        /// </summary>
        private Curve ProjectToPlaneOfView(IGeoCurve edgeCurve)
        {
            return GeomFunc.ProjectToPlane(
                GeomFunc.toCurve(edgeCurve, 1e-08, false, 0.001),
                Plane.CreateByNormalAndOrigin(ActiveView.ViewDirection, ActiveView.Origin),
                1e-08);
        }

        /// <summary>
        /// Merges the curves, projects them onto the view plane and fixes their direction. The
        /// result is then rebuilt as a simplified polyline curve with horizontal-projection
        /// parametrization; null at any step yields null.
        /// </summary>
        private Curve3d ToSingleCurve(List<Curve> curves)
        {
            if (curves.Count == 0)
            {
                return null;
            }

            PolyCurve polyCurve = CreateContiguousCurve(curves);
            if (polyCurve == null)
            {
                return null;
            }

            Curve revitCurve = ProjectToPlaneOfView(polyCurve);

            if (revitCurve == null)
            {
                return null;
            }

            revitCurve = HandleDirection(revitCurve);
            if (revitCurve == null)
            {
                return null;
            }

            var simplifiedVertices = SimplifyPoints(revitCurve.Tessellate());

            return InfraCurveFactory.CreateAsGeoCurve(
                simplifiedVertices.ToList(),
                ParametrizationMode.HorizontalProjection);
        }

        public class PlacementEdge
        {
            public Edge Edg;

            public Element Element;

            public Transform Xform;

            /// <summary>
            /// Requires all three fields; entries with no Edge geometry behind the reference fail
            /// this and are skipped.
            /// </summary>
            public bool IsValid =>
                Edg != null && Element != null && Xform != null;
        }

        /// <summary>
        /// In family documents only GenericForm passes. In projects, family instances, floors and
        /// walls always pass, while direct shapes pass only with the matching application id or a
        /// listed category id. Only linear references, which are edges, are accepted.
        /// </summary>
        private class EdgeSelectionFilter : ISelectionFilter
        {
            #region IFilter

            private static readonly HashSet<int> SValidCategories = new HashSet<int>
                {
                    (int) BuiltInCategory.OST_StructuralFraming,
                    (int) BuiltInCategory.OST_GenericModel,
                    (int) BuiltInCategory.OST_StructuralFoundation,
                    -2001336,
                    -2001354,
                    -2006137,
                    -2006134,
                    -2006133,
                    -2006135,
                    -2006131,
                    -2006136,
                    (int) BuiltInCategory.OST_StructuralColumns,
                    -2006130,
                    -2006138,
                    -2006132,
                };

            public bool AllowElement(Element elem)
            {
                if (elem == null)
                {
                    return false;
                }

                if (elem.Document.IsFamilyDocument)
                {
                    return elem is GenericForm;
                }

                switch (elem)
                {
                    case FamilyInstance _:
                    case Floor _:
                    case Wall _:
                        return true;
                    case DirectShape directShape:
                        return directShape.ApplicationId == Analysis.StructuralHelper.s_AppID
                               || SValidCategories.Contains(directShape.Category.Id.IntegerValue);
                }

                return false;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                if (r == null)
                {
                    return false;
                }

                return r.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_LINEAR;
            }

            #endregion
        }
    }

    public sealed class AxisDimension : FreeformDimension
    {
        public AxisDimension(View view)
            : base(view)
        {
        }

        /// <summary>
        /// Without a dependent definition the curve is computed from alignment data when present,
        /// or else from the raw geometry curve starting at the plan view station, or 0 when there
        /// is no plan view. With one, a curve offset by the U and V values is computed and then
        /// projected from station 0. It returns null when no curve results.
        /// </summary>
        public AxisDimension WithAxis(brarerio.model.bridge.Axis axis, DependentAxisDefinition dep = null)
        {
            Curve3d curve;

            var po = axis.geometry.plan_view;
            if (dep == null)
            {
                curve = InfraCurveFactory.hasAlignmentData(axis.geometry)
                    ? InfraCurveFactory.computeSofGeoCurve(po, null)
                    : InfraCurveFactory.CreateHorizontalProjection(
                        axis.geometry.curve,
                        po?.station ?? 0.0,
                        ParametrizationMode.HorizontalProjection);
            }

            else
            {
                var curveEntity = InfraCurveFactory.computeSofDependentCurve(
                    axis,
                    dep.Offsets[DependentAxisDefinition.OffsetDirection.U],
                    dep.Offsets[DependentAxisDefinition.OffsetDirection.V],
                    null,
                    ParametrizationMode.UniformDistribution);

                curve = InfraCurveFactory.CreateHorizontalProjection(
                    curveEntity,
                    0.0,
                    ParametrizationMode.HorizontalProjection);
            }

            if (curve == null)
            {
                return null;
            }

            SetSingleCurve(curve);

            return this;
        }
    }
}
