// Stand-in for the Revit API: a rebar element: a shape-driven set of bars or a free-form bar, with
// its type, host, shape, hooks, layout and curves. A free-form bar made for a server of the rebar
// update service gets its curves from that server when it is created or updated; nothing else is
// regenerated.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.Structure
{
    public class Rebar : Element
    {
        internal readonly BarSet m_set = new BarSet();
        internal ElementId m_hostId = ElementId.InvalidElementId;
        internal bool m_isFreeForm;
        internal Guid m_serverId = Guid.Empty;
        /// <summary>The curves of each bar of a free-form rebar.</summary>
        internal List<IList<Curve>> m_freeFormCurves = new List<IList<Curve>>();
        internal RebarConstraintsManager m_constraints;
        private readonly HashSet<int> m_solidInViews = new HashSet<int>();
        private readonly HashSet<int> m_unobscuredInViews = new HashSet<int>();

        public static Rebar CreateFromCurves(Document doc, RebarStyle style, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient,
            bool useExistingShapeIfPossible, bool createNewShape)
        {
            checkCurves(curves, norm);
            var shape = useExistingShapeIfPossible ? RebarShape.findMatching(doc, style, curves) : null;
            if (shape == null && createNewShape)
            {
                shape = RebarShape.createMatching(doc, style, curves);
            }
            if (shape == null)
            {
                return null;
            }
            return create(doc, shape, barType, startHook, endHook, host, norm, curves, startHookOrient, endHookOrient);
        }

        public static Rebar CreateFromCurvesAndShape(Document doc, RebarShape rebarShape, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient)
        {
            checkCurves(curves, norm);
            if (!rebarShape.matches(curves))
            {
                throw new ArgumentException("The curves do not match the rebar shape.");
            }
            return create(doc, rebarShape, barType, startHook, endHook, host, norm, curves, startHookOrient, endHookOrient);
        }

        /// <summary>True when the curves follow the shape's segments, one by one.</summary>
        public static bool RebarShapeMatchesCurvesAndHooks(RebarShape rebarShape, RebarBarType barType, XYZ norm, IList<Curve> curves,
            RebarHookType startHook, RebarHookType endHook, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient) =>
            rebarShape.matches(curves) && isChain(curves) && isInPlane(curves, norm);

        /// <summary>A free-form bar with the given curves, one list a bar; null when a list is empty
        /// or its curves do not join end to end.</summary>
        public static Rebar CreateFreeForm(Document doc, RebarBarType barType, Element host, IList<IList<Curve>> curves, out RebarFreeFormValidationResult error)
        {
            // Only empty lists and gaps between consecutive curves are checked, so the result is
            // Success or CurvesNotContinuous; Revit checks more and can report other results.
            error = curves.Any() && curves.All(set => set.Any() && isChain(set)) ? RebarFreeFormValidationResult.Success : RebarFreeFormValidationResult.CurvesNotContinuous;
            if (error != RebarFreeFormValidationResult.Success)
            {
                return null;
            }
            var bar = createFreeForm(doc, barType, host);
            bar.m_freeFormCurves = curves.Select(set => (IList<Curve>)set.ToList()).ToList();
            bar.m_set.m_shapeId = (RebarShape.findMatching(doc, RebarStyle.Standard, curves.First()) ?? RebarShape.createMatching(doc, RebarStyle.Standard, curves.First())).Id;
            return bar;
        }

        /// <summary>A free-form bar whose curves the given server of the rebar update service
        /// generates; it starts as one bar without curves. Null when no such server is registered.</summary>
        public static Rebar CreateFreeForm(Document doc, Guid serverGUID, RebarBarType barType, Element host)
        {
            var service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
            if (!(service.GetServer(serverGUID) is IRebarUpdateServer server))
            {
                return null;
            }
            var bar = createFreeForm(doc, barType, host);
            bar.m_serverId = serverGUID;
            bar.m_freeFormCurves.Add(new List<Curve>());
            var handles = new RebarHandlesData();
            if (server.GetCustomHandles(handles))
            {
                bar.m_constraints = new RebarConstraintsManager(handles.m_handles);
            }
            bar.askServer(new RebarUpdateCurvesData(bar));
            return bar;
        }

        private static Rebar createFreeForm(Document doc, RebarBarType barType, Element host)
        {
            var bar = doc.add(new Rebar());
            bar.m_isFreeForm = true;
            bar.m_set.m_document = doc;
            bar.m_set.m_typeId = barType.Id;
            bar.m_typeId = barType.Id;
            bar.m_hostId = host.Id;
            bar.m_constraints = new RebarConstraintsManager(new List<RebarConstrainedHandle>());
            return bar;
        }

        private static Rebar create(Document doc, RebarShape shape, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient)
        {
            var bar = doc.add(new Rebar());
            bar.m_set.m_document = doc;
            bar.m_set.m_curves = curves.ToList();
            bar.m_set.m_normal = norm.Normalize();
            bar.m_set.m_typeId = barType.Id;
            bar.m_typeId = barType.Id;
            bar.m_set.m_shapeId = shape.Id;
            bar.m_set.m_style = shape.RebarStyle;
            bar.m_set.m_hookTypeIds = new[] { startHook?.Id ?? ElementId.InvalidElementId, endHook?.Id ?? ElementId.InvalidElementId };
            bar.m_set.m_hookOrientations = new[] { startHookOrient, endHookOrient };
            bar.m_hostId = host.Id;
            bar.m_constraints = new RebarConstraintsManager(new List<RebarConstrainedHandle>());
            return bar;
        }

        private static void checkCurves(IList<Curve> curves, XYZ norm)
        {
            if (curves == null || !curves.Any() || !isChain(curves))
            {
                throw new ArgumentException("The curves do not form a chain.");
            }
            if (!isInPlane(curves, norm))
            {
                throw new ArgumentException("The curves do not lie in a plane perpendicular to the normal.");
            }
        }

        internal static bool isChain(IList<Curve> curves)
        {
            for (var i = 1; i < curves.Count; ++i)
            {
                if (!curves[i].GetEndPoint(0).IsAlmostEqualTo(curves[i - 1].GetEndPoint(1), 1e-6))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool isInPlane(IList<Curve> curves, XYZ norm)
        {
            var n = norm.Normalize();
            var origin = curves.First().GetEndPoint(0);
            return !n.IsZeroLength() && curves.SelectMany(cv => cv.Tessellate()).All(pt => Math.Abs((pt - origin).DotProduct(n)) < 1e-6);
        }

        /// <summary>Asks the bar's server for its curves; the bar keeps those the server adds.</summary>
        internal void askServer(RebarUpdateCurvesData update)
        {
            var service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
            if (!(service.GetServer(m_serverId) is IRebarUpdateServer server))
            {
                return;
            }
            var data = new RebarCurvesData(update);
            if (server.GenerateCurves(data) && data.m_added.Any())
            {
                m_freeFormCurves = data.m_added;
            }
        }

        /// <summary>The box around the centre lines of all bars.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view is ignored and the box takes only the tessellated centre lines, without the
            // bar diameter, while Revit's box encloses the bars' solid geometry.
            var pts = Enumerable.Range(0, NumberOfBarPositions)
                .SelectMany(i => GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, i))
                .SelectMany(cv => cv.Tessellate()).ToList();
            return BoundingBoxXYZ.around(pts);
        }

        public bool IsRebarFreeForm() => m_isFreeForm;

        public bool IsRebarShapeDriven() => !m_isFreeForm;

        public RebarShapeDrivenAccessor GetShapeDrivenAccessor() =>
            m_isFreeForm ? throw new InvalidOperationException("The rebar is free form.") : new RebarShapeDrivenAccessor(this);

        public RebarFreeFormAccessor GetFreeFormAccessor() =>
            m_isFreeForm ? new RebarFreeFormAccessor(this) : throw new InvalidOperationException("The rebar is shape driven.");

        public ElementId GetHostId() => m_hostId;

        public ElementId GetShapeId() => m_set.m_shapeId;

        /// <summary>
        /// Fixed to false, with the single shape id below; Revit can match some bars with several
        /// shapes.
        /// </summary>
        public bool CanBeMatchedWithMultipleShapes() => false;

        public IList<ElementId> GetAllRebarShapeIds() => new List<ElementId> { m_set.m_shapeId };

        public ElementId GetHookTypeId(int end) => m_set.m_hookTypeIds[end];

        public void SetHookTypeId(int end, ElementId hookTypeId) => m_set.m_hookTypeIds[end] = hookTypeId;

        public RebarHookOrientation GetHookOrientation(int end) => m_set.m_hookOrientations[end];

        public void SetHookOrientation(int end, RebarHookOrientation orientation) => m_set.m_hookOrientations[end] = orientation;

        public RebarLayoutRule LayoutRule => m_set.m_rule;

        /// <summary>
        /// Always Uniform in this stub; Revit reports VaryingLength for sets whose bars differ in
        /// length.
        /// </summary>
        public DistributionType DistributionType => DistributionType.Uniform;

        public int NumberOfBarPositions => m_isFreeForm ? m_freeFormCurves.Count : m_set.NumberOfBarPositions;

        public int Quantity => m_isFreeForm ? m_freeFormCurves.Count : m_set.Quantity;

        public double MaxSpacing
        {
            get => m_set.m_spacing;
            set => m_set.setLayout(m_set.m_rule, m_set.m_number, value, m_set.m_arrayLength, m_set.m_barsOnNormalSide, m_set.m_includeFirst, m_set.m_includeLast);
        }

        public bool IncludeFirstBar => m_set.m_includeFirst;

        public bool IncludeLastBar => m_set.m_includeLast;

        public bool DoesBarExistAtPosition(int barPosition) =>
            m_isFreeForm ? barPosition >= 0 && barPosition < m_freeFormCurves.Count : m_set.DoesBarExistAtPosition(barPosition);

        /// <summary>
        /// All four options are ignored and the stored curves come back as given, so hooks and bend
        /// fillets never appear, unlike Revit, which adds them unless they are suppressed.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius,
            MultiplanarOption multiplanarOption, int barPositionIndex) =>
            m_isFreeForm ? m_freeFormCurves[barPositionIndex].Select(cv => cv.Clone()).ToList() : m_set.GetCenterlineCurves(barPositionIndex);

        public double TotalLength => m_isFreeForm ? m_freeFormCurves.Sum(set => set.Sum(cv => cv.Length)) : m_set.TotalLength;

        public double Volume => TotalLength * Math.PI * m_set.BarDiameter * m_set.BarDiameter / 4;

        public RebarBendData GetBendData() => m_set.GetBendData();

        public ReinforcementRoundingManager GetReinforcementRoundingManager() => new RebarRoundingManager();

        public RebarConstraintsManager GetRebarConstraintsManager() => m_constraints;

        public bool ConstraintsCanBeEdited() => true;

        /// <summary>
        /// Always the invalid id in this stub; Revit gives the coupler at that end when there is
        /// one.
        /// </summary>
        public ElementId GetCouplerId(int end) => ElementId.InvalidElementId;

        /// <summary>
        /// Always false, whatever the view; Revit reports whether the view cuts the bar in section.
        /// </summary>
        public bool IsRebarInSection(View dBView) => false;

        public bool CanApplyPresentationMode(View dBView) => true;

        public bool IsBarHidden(View view, int barIndex) => m_set.IsBarHidden(view, barIndex);

        public void SetBarHiddenStatus(View view, int barIndex, bool hide) => m_set.SetBarHiddenStatus(view, barIndex, hide);

        public bool IsSolidInView(View3D view) => m_solidInViews.Contains(view.GetHashCode());

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid) m_solidInViews.Add(view.GetHashCode()); else m_solidInViews.Remove(view.GetHashCode());
        }

        public bool IsUnobscuredInView(View view) => m_unobscuredInViews.Contains(view.GetHashCode());

        public void SetUnobscuredInView(View view, bool unobscured)
        {
            if (unobscured) m_unobscuredInViews.Add(view.GetHashCode()); else m_unobscuredInViews.Remove(view.GetHashCode());
        }
    }
}
