/*
 * Holds everything needed to rebuild a Revit rebar set: centerline curves, shape, bar type, hooks,
 * normal and layout. It is filled either from explicit values or by copying an existing Rebar or
 * RebarInSystem, and can then create a new Rebar in a host or append an item to a RebarContainer.
 * Every constructor ends by checking the arc bends against the bar type's minimum bend diameter,
 * and that flag gates the shape-driven and free-form creation calls. createRebarInHost tries
 * shape-matched creation, then free-form creation, then falls back to a single RevitSingleIRebar,
 * and only then applies the stored layout. The setters change state between construction and
 * creation, but only the constructors compute the bend flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Reinforcement.Dialogs;
using BrareRio.Utils;
using Math = BrareRio.Utils.Math;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Revit.Reinforcement
{
    public class RevitRebar
    {
        /// <summary>
        /// Computed only in the constructors from the curves, style and bar type at that moment, so
        /// later setCurves calls leave it unchanged.
        /// </summary>
        private readonly bool m_isRebarTypeValid;
        protected Document m_revitDocument;
        protected Element m_hostElement;
        /// <summary>
        /// Centerline chain in Revit internal feet, ordered from the start end (hook index 0) to
        /// the end (hook index 1); hooks are kept in the hook fields, not as curves.
        /// </summary>
        protected IList<Curve> m_curvesArray;
        protected RebarShape m_rebarShape;
        protected RebarBarType m_rebarType;
        /// <summary>
        /// Bar count passed to the layout step; copied from NumberOfBarPositions when built from an
        /// existing bar.
        /// </summary>
        protected int m_barNumber;
        protected double m_spacing;
        protected double m_diameter;
        protected RebarLayoutRule m_layoutRule;
        /// <summary>
        /// Null whenever the layout rule is Single, so the layout step then receives a path length
        /// of 0.
        /// </summary>
        protected Line m_distributionPath;
        protected XYZ m_normal;
        /// <summary>
        /// Only filled when copying an existing bar; the explicit-value constructor leaves it at 0,
        /// and barLength returns it unchanged.
        /// </summary>
        protected double m_length;
        /// <summary>
        /// A null hook type means no hook at that end.
        /// </summary>
        protected RebarHookType m_startHook, m_endHook;
        protected RebarHookOrientation m_hookOrientation1, m_hookOrientation2;
        protected RebarStyle m_rebarStyle;
        protected bool m_barsOnNormalSide;
        protected bool m_includeFirstBar;
        protected bool m_includeLastBar;

        /// <summary>
        /// With a Single rule, the spacing and path arguments are ignored and stored as 0 and null.
        /// Hooks start empty with Right orientations and all bars included. If there are several
        /// curves and some are arcs, rbType must not be null, because the bend check reads its bend
        /// diameters.
        /// </summary>
        public RevitRebar(Document revitDoc, Element host, RebarShape shape, RebarBarType rbType, IList<Curve> curves, Line path,
            XYZ normal, double diameter, int nBars, RebarLayoutRule rule, double spacing, RebarStyle style)
        {
            this.m_revitDocument = revitDoc;
            this.m_hostElement = host;
            this.m_rebarShape = shape;
            this.m_rebarType = rbType;
            this.m_curvesArray = curves;
            this.m_barNumber = nBars;
            this.m_layoutRule = rule;
            this.m_spacing = this.m_layoutRule == RebarLayoutRule.Single ? 0.0 : spacing;
            this.m_diameter = diameter;
            this.m_distributionPath = this.m_layoutRule == RebarLayoutRule.Single ? null : path;
            this.m_normal = normal;
            this.m_length = 0.0;
            this.m_rebarStyle = style;
            this.m_startHook = null;
            this.m_endHook = null;
            this.m_hookOrientation1 = RebarHookOrientation.Right;
            this.m_hookOrientation2 = RebarHookOrientation.Right;
            this.m_barsOnNormalSide = true;
            this.m_includeFirstBar = true;
            this.m_includeLastBar = true;
            this.m_isRebarTypeValid = this.IsRebarTypeValid();
        }

        /// <summary>
        /// The geometry, count and layout come from the bar, but the caller chooses the shape, bar
        /// type and hook types, and the document comes from the host.
        /// </summary>
        public RevitRebar(Rebar bar, Element host, RebarShape shape, RebarBarType rbType, RebarHookType startHookType, RebarHookType endHookType)
        {
            this.m_revitDocument = host.Document;
            this.m_hostElement = host;
            this.m_rebarShape = shape;
            this.m_rebarType = rbType;
            // The arguments ask for the first bar position's centerline with hooks and bend radii
            // suppressed, which matches keeping hooks separately in the hook fields.
            this.m_curvesArray = bar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
            this.m_barNumber = bar.NumberOfBarPositions;
            this.m_layoutRule = bar.LayoutRule;
            this.m_spacing = this.m_layoutRule == RebarLayoutRule.Single ? 0.0 : bar.MaxSpacing;
            this.m_diameter = this.m_rebarType.BarDiameter;
            this.m_distributionPath = this.m_layoutRule == RebarLayoutRule.Single ? null : bar.GetShapeDrivenAccessor().GetDistributionPath();
            this.m_normal = bar.GetShapeDrivenAccessor().Normal;
            this.m_length = bar.TotalLength;
            this.m_rebarStyle = this.m_rebarShape.RebarStyle;
            this.m_startHook = startHookType;
            this.m_endHook = endHookType;
            this.m_hookOrientation1 = bar.GetHookOrientation(0);
            this.m_hookOrientation2 = bar.GetHookOrientation(1);

            // BarsOnNormalSide and the include-first and include-last flags are only read for sets
            // with more than one position; a single bar keeps the defaults of true.
            if (bar.NumberOfBarPositions > 1)
            {
                this.m_barsOnNormalSide = bar.GetShapeDrivenAccessor().BarsOnNormalSide;
                this.m_includeFirstBar = bar.IncludeFirstBar;
                this.m_includeLastBar = bar.IncludeLastBar;
            }
            else
            {
                this.m_barsOnNormalSide = true;
                this.m_includeFirstBar = true;
                this.m_includeLastBar = true;
            }

            this.m_isRebarTypeValid = this.IsRebarTypeValid();
        }

        /// <summary>
        /// Resolves the host, shape and bar type through document lookups of the bar's ids. With
        /// reverse set, the copy describes the same bar traversed from its other end.
        /// </summary>
        public RevitRebar(Rebar bar, bool reverse = false)
        {
            m_revitDocument = bar.Document;
            m_hostElement = m_revitDocument.getElement(bar.GetHostId());
            m_rebarShape = m_revitDocument.getElement<RebarShape>(bar.GetShapeId());
            m_rebarType = m_revitDocument.getElement<RebarBarType>(bar.GetTypeId());
            m_curvesArray = bar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
            m_barNumber = bar.NumberOfBarPositions;
            m_layoutRule = bar.LayoutRule;
            m_spacing = m_layoutRule == RebarLayoutRule.Single ? 0.0 : bar.MaxSpacing;
            m_diameter = m_rebarType.BarDiameter;
            m_distributionPath = m_layoutRule == RebarLayoutRule.Single ? null : bar.GetShapeDrivenAccessor().GetDistributionPath();
            m_normal = bar.GetShapeDrivenAccessor().Normal;
            m_length = bar.TotalLength;
            m_rebarStyle = m_rebarShape.RebarStyle;
            // An invalid id means that end has no hook, and it is stored as null rather than
            // looked up.
            ElementId element = bar.GetHookTypeId(0);
            m_startHook = element == ElementId.InvalidElementId ? null : m_revitDocument.getElement<RebarHookType>(element);
            element = bar.GetHookTypeId(1);
            m_endHook = element == ElementId.InvalidElementId ? null : m_revitDocument.getElement<RebarHookType>(element);
            m_hookOrientation1 = bar.GetHookOrientation(0);
            m_hookOrientation2 = bar.GetHookOrientation(1);

            if (bar.NumberOfBarPositions > 1)
            {
                m_barsOnNormalSide = bar.GetShapeDrivenAccessor().BarsOnNormalSide;
                m_includeFirstBar = bar.IncludeFirstBar;
                m_includeLastBar = bar.IncludeLastBar;
            }
            else
            {
                m_barsOnNormalSide = true;
                m_includeFirstBar = true;
                m_includeLastBar = true;
            }

            // Each curve is reversed and the list order is reversed, so curves A(p0→p1), B(p1→p2)
            // become B'(p2→p1), A'(p1→p0). The normal and the normal-side flag are both flipped so
            // bars still fall on the same physical side. Start and end hooks and their
            // orientations are swapped because the ends have exchanged.
            if (reverse)
            {
                m_curvesArray = (from cv in m_curvesArray select cv.CreateReversed()).Reverse().ToList();
                m_normal = -m_normal;
                m_barsOnNormalSide = !m_barsOnNormalSide;
                var tempStart = m_endHook;
                var orient = m_hookOrientation2;
                m_endHook = m_startHook;
                m_startHook = tempStart;
                m_hookOrientation2 = m_hookOrientation1;
                m_hookOrientation1 = orient;
            }

            m_isRebarTypeValid = IsRebarTypeValid();
        }

        /// <summary>
        /// For a member of an area or path system. Hook orientations are not read and default to
        /// Right, and both include flags are always true.
        /// </summary>
        public RevitRebar(RebarInSystem bar)
        {
            this.m_revitDocument = bar.Document;
            this.m_hostElement = this.m_revitDocument.getElement(bar.GetHostId());
            this.m_rebarShape = this.m_revitDocument.getElement<RebarShape>(bar.RebarShapeId);
            this.m_rebarType = this.m_revitDocument.getElement<RebarBarType>(bar.GetTypeId());
            // Uses the three-argument overload, which has no multiplanar option, unlike the Rebar
            // constructors.
            this.m_curvesArray = bar.GetCenterlineCurves(false, true, true);
            this.m_barNumber = bar.NumberOfBarPositions;
            this.m_layoutRule = bar.LayoutRule;
            this.m_spacing = this.m_layoutRule == RebarLayoutRule.Single ? 0.0 : bar.MaxSpacing;
            this.m_diameter = this.m_rebarType.BarDiameter;
            this.m_distributionPath = this.m_layoutRule == RebarLayoutRule.Single ? null : bar.GetDistributionPath();
            this.m_normal = bar.Normal;
            this.m_length = bar.TotalLength;
            this.m_rebarStyle = this.m_rebarShape.RebarStyle;
            var _element = bar.GetHookTypeId(0);
            this.m_startHook = _element == ElementId.InvalidElementId ? null : this.m_revitDocument.getElement<RebarHookType>(_element);
            _element = bar.GetHookTypeId(1);
            this.m_endHook = _element == ElementId.InvalidElementId ? null : this.m_revitDocument.getElement<RebarHookType>(_element);
            this.m_hookOrientation1 = RebarHookOrientation.Right;
            this.m_hookOrientation2 = RebarHookOrientation.Right;
            this.m_barsOnNormalSide = bar.NumberOfBarPositions > 1 ? bar.BarsOnNormalSide : true;
            this.m_includeFirstBar = true;
            this.m_includeLastBar = true;
            this.m_isRebarTypeValid = this.IsRebarTypeValid();
        }

        /// <summary>
        /// A single curve is never treated as 3D. Several curves count as 3D only when they are not
        /// coplanar within 1e-8.
        /// </summary>
        private bool Is3dBar => this.m_curvesArray.Count > 1 && !GeomFunc.areCurvesCoplanar(this.m_curvesArray, 0.00000001);

        /// <summary>
        /// Both comparisons go through the tolerant Math helpers, so a value of exactly zero
        /// passes.
        /// </summary>
        public bool IsValid => this.m_hostElement != null && Math.isGreaterOrEqual(this.m_spacing, 0.0) && Math.isGreaterOrEqual(this.m_diameter, 0.0);

        public String Reference { get; set; }

        /// <summary>
        /// Only the rule changes; the count, spacing and path stay as stored and are applied
        /// together in createRebarInHost.
        /// </summary>
        public void setLayouRule(RebarLayoutRule rule)
        {
            this.m_layoutRule = rule;
        }

        /// <summary>
        /// Index 0 is the start of the curve chain and 1 is the end; any other index throws before
        /// state changes. Passing a null hook removes that hook.
        /// </summary>
        public void setHookAt(int loc, RebarHookType hook, RebarHookOrientation orient = RebarHookOrientation.Right)
        {
            switch (loc)
            {
                case 0:
                    this.m_startHook = hook;
                    this.m_hookOrientation1 = orient;
                    return;
                case 1:
                    this.m_endHook = hook;
                    this.m_hookOrientation2 = orient;
                    return;
                default:
                    throw new ArgumentException("Hook location is out of range [0,1]");
            }
        }

        public double barLength()
        {
            return this.m_length;
        }

        /// <summary>
        /// True when any curve is something other than a Line or an Arc; an empty list gives false.
        /// </summary>
        public bool hasComplexCurves()
        {
            return this.m_curvesArray.Any(its => !(its is Line) && !(its is Arc));
        }

        public void setCurves(IList<Curve> curves)
        {
            this.m_curvesArray = curves;
        }

        public void setSpacing(double spacing)
        {
            this.m_spacing = spacing;
        }

        /// <summary>
        /// Adds the raw curve lengths in internal feet and converts only the total through
        /// Units.ft2m, whereas barLength returns the stored value as is.
        /// </summary>
        public double curvesLength()
        {
            double length = 0;
            foreach (Curve c in this.m_curvesArray)
            {
                length += c.Length;
            }
            return Units.ft2m(length);
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it also change this
        /// object's curves.
        /// </summary>
        public IList<Curve> getCurves()
        {
            // return true curves
            return this.m_curvesArray;
        }

        /// <summary>
        /// Returns true with no curves, a single curve, or no arcs. Otherwise each arc's diameter
        /// (2 × radius) must be strictly greater than the style's bend diameter: Standard uses
        /// StandardBendDiameter, any other style uses StirrupTieBendDiameter. For example, with a
        /// bend diameter of 0.1, radius 0.06 gives 0.12 and passes, while radius 0.05 gives 0.10
        /// and fails.
        /// </summary>
        private bool IsRebarTypeValid()
        {
            if (this.m_curvesArray == null || (this.m_curvesArray.Count == 1 || !this.m_curvesArray.Any(o => o is Arc)))
            {
                return true;
            }
            var radii = this.m_curvesArray.Where(cv => cv is Arc).Select(cv => (cv as Arc).Radius * 2);
            var minBendDiameter = this.m_rebarStyle == RebarStyle.Standard ? this.m_rebarType.StandardBendDiameter : this.m_rebarType.StirrupTieBendDiameter;
            return radii.All(r => Math.isGreater(r, minBendDiameter));
        }

        /// <summary>
        /// A host argument also switches the target document, so the stored curves can be rebuilt
        /// in another host or document, optionally moved by xForm.
        /// </summary>
        public virtual Rebar createRebarInHost(Element host = null, Transform xForm = null)
        {
            if (host != null)
            {
                this.m_hostElement = host;
                this.m_revitDocument = host.Document;
            }
            // The layout (rule, count, spacing, path length, side and include flags) is applied
            // only after creation succeeds, on the returned bar.
            var rebar = this.createRebar(xForm);
            if (rebar == null)
            {
                Application.Instance.logError("Error creating Rebar on Element: " + this.m_hostElement.Id);
                return null;
            }
            // set in layout
            ReinforcementHelper.setLayoutRule(rebar, this.m_layoutRule, this.m_barNumber, this.m_spacing, (m_distributionPath == null) ? 0 : m_distributionPath.Length, m_barsOnNormalSide, m_includeFirstBar, m_includeLastBar);
            return rebar;
        }

        /// <summary>
        /// Curves are transformed by xForm, while the normal goes through OfVector, so it is
        /// rotated but not translated. The method makes up to three attempts: shape match,
        /// free-form creation, then a RevitSingleIRebar fallback.
        /// </summary>
        private Rebar createRebar(Transform xForm)
        {
            var hookOrientations = new RebarHookOrientation[2];
            Rebar instance = null;
            var crvs = xForm == null
                ? this.m_curvesArray.ToList()
                : this.m_curvesArray.Select(cv => cv.CreateTransformed(xForm)).ToList();
            var normal = xForm == null ? this.m_normal : xForm.OfVector(this.m_normal);
            if (this.m_rebarShape != null)
            {
                // If the shape matches but the bend check failed, instance stays null and the flow
                // continues to the free-form block below.
                if (Rebar.RebarShapeMatchesCurvesAndHooks(this.m_rebarShape, this.m_rebarType, normal, crvs, this.m_startHook, this.m_endHook, this.m_hookOrientation1, this.m_hookOrientation2))
                {
                    if (this.m_isRebarTypeValid)
                    {
                        instance = Rebar.CreateFromCurvesAndShape(this.m_revitDocument, this.m_rebarShape, this.m_rebarType, this.m_startHook, this.m_endHook, this.m_hostElement, normal, crvs, this.m_hookOrientation1, this.m_hookOrientation2);
                    }
                }
                else
                {
                    // The retry sets both ends to the opposite of the start orientation, whatever
                    // the end orientation was; for example, a stored Left/Right is retried as
                    // Right/Right.
                    if (m_hookOrientation1 == RebarHookOrientation.Left)
                    {
                        hookOrientations[0] = RebarHookOrientation.Right;
                        hookOrientations[1] = RebarHookOrientation.Right;
                    }
                    else
                    {
                        hookOrientations[0] = RebarHookOrientation.Left;
                        hookOrientations[1] = RebarHookOrientation.Left;
                    }
                    if (Rebar.RebarShapeMatchesCurvesAndHooks(this.m_rebarShape, this.m_rebarType, normal, crvs, this.m_startHook, this.m_endHook, hookOrientations[0], hookOrientations[1]))
                    {
                        instance = Rebar.CreateFromCurvesAndShape(this.m_revitDocument, this.m_rebarShape, this.m_rebarType, this.m_startHook, this.m_endHook, this.m_hostElement, normal, crvs, hookOrientations[0], hookOrientations[1]);
                    }
                    else
                    {
                        instance = null;
                    }
                }
            }

            // Reached with no shape, no matching orientation, or a failed bend check.
            if (instance == null)
            {
                try
                {
                    if (this.m_isRebarTypeValid)
                    {
                        instance = Rebar.CreateFromCurves(this.m_revitDocument, this.m_rebarStyle, this.m_rebarType, this.m_startHook, this.m_endHook, this.m_hostElement, normal, crvs, this.m_hookOrientation1, this.m_hookOrientation2, true, true);
                    }
                    // Regenerate before checking, so NumberOfBarPositions and TotalLength reflect
                    // the newly created bar.
                    this.m_revitDocument.Regenerate();
                    // check if rebar has received a layout update
                    // i.e. quantity is valid
                    if (instance == null || instance.NumberOfBarPositions == 0 || Math.isZero(instance.TotalLength))
                    {
                        // A bar with no positions or a zero length is deleted and rebuilt as one
                        // free-form bar without fillets, with the stored hooks applied at each
                        // end.
                        Application.Instance.logWarning("Created Rebar is corrupted and it will be deleted. The Rebar will be deleted and created again as FreeForm");
                        // delete Rebar
                        if (instance != null) this.m_revitDocument.Delete(instance.Id);
                        // create as FreeForm
                        var fabBar = new RevitSingleIRebar(m_revitDocument, m_hostElement, m_rebarType, crvs, m_distributionPath, normal, m_diameter, 1, m_spacing, m_rebarStyle, false);
                        fabBar.setHookAt(0, this.m_startHook, this.m_hookOrientation1);
                        fabBar.setHookAt(1, this.m_endHook, this.m_hookOrientation2);
                        // If the fallback also fails, instance becomes null and the caller logs
                        // the creation error.
                        var irebar = fabBar.createIRebarInHost();
                        if (irebar == null)
                        {
                            Application.Instance.logMessage("Cannot create Rebar as FreeForm");
                        }

                        instance = irebar?.Rebar;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from creation, regeneration or the first fallback lands here.
                    // Whether fillets are included is read from the user's creation settings
                    // stored in the document, using default settings when none exist.
                    UserDictionaryAccess dictAccess = new UserDictionaryAccess(this.m_revitDocument);
                    dictAccess.deserializeFromDictionary(ConfigRebarCreationWindow.ConfigRebarCreationItem.Sof_Key, out ConfigRebarCreationWindow.ConfigRebarCreationItem item);
                    if (item == null) item = new ConfigRebarCreationWindow.ConfigRebarCreationItem();

                    // create as FreeForm
                    var fabBar = new RevitSingleIRebar(m_revitDocument, m_hostElement, m_rebarType, crvs, m_distributionPath, normal, m_diameter, 1, m_spacing, m_rebarStyle, item.IncludeFillets); // reinf fillets
                    fabBar.setHookAt(0, this.m_startHook, this.m_hookOrientation1);
                    fabBar.setHookAt(1, this.m_endHook, this.m_hookOrientation2);
                    var irebar = fabBar.createIRebarInHost();
                    if (irebar != null)
                    {
                        // Logs the new element id together with the exception message that
                        // triggered the fallback.
                        Application.Instance.logMessage($"Rebar create as RebarContainer BrareRio_FreeForm {irebar.Element.Id.IntegerValue} -> {ex.Message}");
                        instance = irebar.Rebar;
                    }
                }
            }
            // May be null when no attempt produced a bar.
            return instance;
        }

        /// <summary>
        /// A non-coplanar chain gets a normal computed from the transformed curves. A planar chain
        /// uses the stored normal as it is.
        /// </summary>
        internal RebarContainerItem createInContainer(RebarContainer rbc, Transform xForm = null)
        {
            RebarContainerItem instance = null;
            RebarHookOrientation[] hookOrientations = new RebarHookOrientation[2];
            var crvs = xForm == null ? this.m_curvesArray.ToList() : this.m_curvesArray.Select(cv => cv.CreateTransformed(xForm)).ToList();
            bool isComplexBar = Is3dBar;

            try
            {
                var normal = isComplexBar ? ReinforcementHelper.assignBarNormal(crvs) : this.m_normal;
                // Decides whether the whole chain can be appended as one item; otherwise each
                // curve becomes its own item.
                if (ReinforcementHelper.canCreateRebar(crvs))
                {
                    instance = rbc.AppendItemFromCurves(this.m_rebarStyle, this.m_rebarType, this.m_startHook, this.m_endHook, normal, crvs,
                       this.m_hookOrientation1, this.m_hookOrientation2, true, true);
                    // The appended item may not have the requested hook types or orientations, so
                    // each one is compared and set explicitly. A hook type is only forced when one
                    // was requested (not null).
                    if (instance != null)
                    {
                        if (this.m_startHook != null && instance.GetHookTypeId(0).IntegerValue != this.m_startHook.Id.IntegerValue)
                        {
                            // update first hook
                            instance.SetHookTypeId(0, this.m_startHook.Id);
                        }
                        if (instance.GetHookOrientation(0) != m_hookOrientation1)
                        {
                            // update start hook orientation
                            instance.SetHookOrientation(0, m_hookOrientation1);
                        }
                        if (instance.GetHookOrientation(1) != m_hookOrientation2)
                        {
                            // update end hook
                            instance.SetHookOrientation(1, m_hookOrientation2);
                        }
                        if (this.m_endHook != null && instance.GetHookTypeId(1).IntegerValue != this.m_endHook.Id.IntegerValue)
                        {
                            // update last hook type
                            instance.SetHookTypeId(1, this.m_endHook.Id);
                        }
                    }
                }
                else
                {
                    // For a chain of three curves, each is appended without hooks and with its own
                    // normal. Item 0 then gets the start hook settings, item 2 gets the end
                    // settings, and item 1 gets none.
                    Application.Instance.logError("Cannot append rebar to container using given curves");
                    int i = 0;
                    int last = crvs.Count - 1;
                    // create each individual curve as unique RebarContainerItemCurve
                    foreach (Curve curve in crvs)
                    {
                        normal = ReinforcementHelper.assignBarNormal(curve);
                        instance = rbc.AppendItemFromCurves(this.m_rebarStyle, this.m_rebarType, null, null, normal,
                          new List<Curve>(1) { curve }, this.m_hookOrientation1, this.m_hookOrientation2, true, true);
                        // update hook of first item and hook of last item
                        if (instance != null && (i == 0 || i == last))
                        {
                            if (i == 0)
                            {
                                if (this.m_startHook != null && instance.GetHookTypeId(0).IntegerValue != this.m_startHook.Id.IntegerValue)
                                {
                                    // update first hook
                                    instance.SetHookTypeId(0, this.m_startHook.Id);
                                }
                                if (instance.GetHookOrientation(0) != m_hookOrientation1)
                                {
                                    // update orientation
                                    instance.SetHookOrientation(0, m_hookOrientation1);
                                }
                            }
                            else if (i == last)
                            {
                                if (instance.GetHookOrientation(1) != m_hookOrientation2)
                                {
                                    // update orientation
                                    instance.SetHookOrientation(1, m_hookOrientation2);
                                }
                                if (this.m_endHook != null && instance.GetHookTypeId(1).IntegerValue != this.m_endHook.Id.IntegerValue)
                                {
                                    // update last hook
                                    instance.SetHookTypeId(1, this.m_endHook.Id);
                                }
                            }
                        }
                        // Tracks the curve's position so the first and last items can be
                        // recognised.
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failing curves are drawn as direct-shape lines so they can be inspected. The
                // last container item is removed only if its total length is at most 0. The return
                // value can still be an item appended before the failure.
                Application.Instance.logError(ex.Message);
                GeomFunc.createModelCurvesAsDirectShape(crvs, this.m_revitDocument, BuiltInCategory.OST_Lines, "ApplicationId", "Id_", "");
                if (rbc.Any())
                {
                    Application.Instance.logError("Corrupted RebarContainerItem was removed");
                    var toRemove = rbc.GetItem(rbc.ItemsCount - 1);
                    if (Math.isLessOrEqual(toRemove.TotalLength, 0))
                    {
                        rbc.RemoveItem(toRemove);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Wraps the bar created by createRebarInHost; a null result passes through as null.
        /// </summary>
        public virtual IRebarElement createIRebarInHost(Element host = null, Transform xForm = null)
        {
            var rebar = this.createRebarInHost(host, xForm);
            if (rebar == null)
            {
                return null;
            }
            return new IRebarElement(rebar);
        }

        /// <summary>
        /// Chains without arcs are ignored, so an empty list or straight bars return true. Every
        /// arc across all chains must pass the same diameter test as IsRebarTypeValid. Only the
        /// first chain is then checked for fillets, using the centerline bend radius BendRadius +
        /// BarDiameter/2; for example, 0.1 + 0.04/2 = 0.12.
        /// </summary>
        protected bool barCanbeBent(RebarBendData data, List<IList<Curve>> curves)
        {
            // filter out curves that are not arcs
            var arcs = curves.Where(it => it.Any(cv => cv is Arc));
            if (!arcs.Any())
            {
                // is only a straight bar
                return true;
            }
            // get all radii as diameters
            var rads = arcs.SelectMany(it => it).Where(cv => cv is Arc).Select(cv => (cv as Arc).Radius * 2).ToList();
            // check that radii are bigger than the minimal bending radii
            // according to the rebar style
            var minBendDiameter = this.m_rebarStyle == RebarStyle.Standard ? this.m_rebarType.StandardBendDiameter : this.m_rebarType.StirrupTieBendDiameter;
            var isValid = rads.All(r => Math.isGreater(r, minBendDiameter));
            if (!isValid) return false;

            // Adding half the bar diameter gives the radius measured to the bar's centerline
            // rather than its inner face.
            var bendRadius = data.BendRadius + data.BarDiameter * 0.5;
            // check for valid fillet segments
            var valid = curves.First().Incremental((crv, next) => GeomFunc.computefilletArcLengths(crv, next, bendRadius, null)).Any(r => r == null);
            // True here means at least one pair of consecutive curves produced no fillet lengths,
            // so the bar cannot be bent.
            if (valid) return false;
            var crvs = ReinforcementHelper.areFilletCurvesValid(curves.First(), bendRadius, m_normal);
            return crvs;
        }
    }
}
