/*
 * Builds Revit free-form rebar on a host element, either directly from sets of curves or through a
 * rebar update server identified by a GUID. The constructor that is used sets the server status,
 * and createIRebarInHost dispatches on it. The disconnected path calls Rebar.CreateFreeForm with
 * the curves, and retries with simplified curves if validation fails. The connected path creates
 * server-driven rebar, sets its curves, then copies the layout settings back onto it. Both paths
 * work inside sub-transactions, write direct-shape model curves when the API throws, and apply
 * start and end hooks held by the base class. Static helpers map server GUIDs to a server type and
 * to handle tags, and copy host-face or cover constraints between two rebars with start and end
 * offsets.
 */
namespace BrareRio.Revit.Reinforcement {
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExternalService;
    using Autodesk.Revit.DB.Structure;

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;

    using BrareRio.Revit.Geometry;

    /// <summary>
    /// The base class receives the document, host, bar type, bar count, layout, spacing and style.
    /// Its other arguments are passed as null or zero, so the geometry comes only from m_curves or
    /// from the server.
    /// </summary>
    public class RevitFreeFormRebar : RevitRebar
    {
        private const string c_DS_objId = "sof_revit_rebar_";
        private const string c_DS_name = "3d Rebar";
        private const int c_maxSeg = 10;
        #region private member data
        /// <summary>
        /// multi-lined curve of the free-form rebar 
        /// </summary>
        private List<IList<Curve>> m_curves;
        private static readonly Guid s_adsk_ffr_server = new Guid("26046CB6-7954-47A3-AB4F-EE3A7E35A2EC");

        /// <summary>
        /// the guid id if we want to create free form rebar
        /// </summary>
        private Guid m_server;
        /// <summary>
        /// Chooses the creation path in createIRebarInHost. In this class only the constructors
        /// assign it: Disconnected for the direct-curve constructor, Connected for the GUID
        /// constructor.
        /// </summary>
        private ServerStatus m_sStatus;
        /// <summary>
        /// Rebar update service from the registry. createIRebarFromServer uses it to check that
        /// m_server is a registered server id before creating anything.
        /// </summary>
        private ExternalService m_service;
        #endregion

        private enum ServerStatus
        {
            Disconnected = 0,
            Connected = 1
        }

        /// <summary>
        /// True only when there are at least two curve sets and the first set is not coplanar
        /// within 1e-8. A single set never counts as 3D, whatever its shape.
        /// </summary>
        public bool Is3d { get; private set; }

        #region constructors
        /// <summary>
        /// Direct-curve constructor: it leaves the server GUID empty and the status Disconnected,
        /// so creation goes through Rebar.CreateFreeForm with the curves. curves must be non-null,
        /// because Count is read at once.
        /// </summary>
        public RevitFreeFormRebar(Document revitDoc
                                , Element host
                                , RebarBarType rbType
                                , List<IList<Curve>> curves
                                , RebarLayoutRule layout = RebarLayoutRule.Single
                                , RebarStyle style = RebarStyle.Standard)
            : base(revitDoc, host, null, rbType, null, null, null, 0.0, 1, layout, 0.0, style)
        {
            this.m_curves = curves;
            this.Is3d = (this.m_curves.Count > 1 && !this.m_curves.First().areCurvesCoplanar(1e-8));
            this.m_server = Guid.Empty;
            this.m_sStatus = ServerStatus.Disconnected; 
            this.m_service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
        }

        // constructor for aligned and free-form server, setting guid
        public RevitFreeFormRebar(Document revitDoc
                                , Element host
                                , RebarBarType rbType
                                , Guid guid
                                , List<IList<Curve>> curves = null
                                , RebarLayoutRule layout = RebarLayoutRule.Single
                                , double spacing = 0.0
                                , int nBars = 1
                                , RebarStyle style = RebarStyle.Standard)
            : base(revitDoc, host, null, rbType, null, null, null, 0.0, nBars, layout, spacing, style)
        {
            // curves may be null for the server constructor; then Is3d is false and SetCurves is
            // skipped during creation.
            this.m_curves = curves;
            this.Is3d = (this.m_curves != null && this.m_curves.Count > 1 && !this.m_curves.First().areCurvesCoplanar(1e-8));
            // The GUID is copied through its string form. The status is Connected regardless, so
            // an unregistered GUID leads createIRebarFromServer to return null.
            this.m_server = new Guid(guid.ToString());
            this.m_sStatus = ServerStatus.Connected;
            this.m_service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
        }
        #endregion

        #region public member functions
        /// <summary>
        /// Returns the Rebar wrapped by createIRebarInHost, or null when the wrapped element is not
        /// a Rebar.
        /// </summary>
        public override Rebar createRebarInHost(Element host = null, Transform xForm = null)
        {
            IRebarElement element = this.createIRebarInHost(host, xForm);

            if (element.Element is Rebar)
            {
                return element.Element as Rebar;
            }
            else
            {
                return null;
            }
        }

        public override IRebarElement createIRebarInHost(Element host = null, Transform xForm = null)
        {
            // A host passed in replaces the stored host for this call and all later ones; null
            // keeps the current host.
            if (host != null)
            {
                this.m_hostElement = host;
            }

            // create a rebar object
            IRebarElement rebar = null;

            switch (this.m_sStatus)
            {
                case ServerStatus.Disconnected:
                    rebar = this.createIRebarElement(xForm);
                    break;
                case ServerStatus.Connected:
                    rebar = this.createIRebarFromServer(xForm);
                    // The server overload of CreateFreeForm takes no layout arguments, so the base
                    // layout rule, bar count and spacing are applied to the new rebar here, after
                    // it exists.
                    if (rebar != null)
                    {
                        // then transfer the set of properties back to the free-form rebar
                        ReinforcementHelper.setLayoutRule(rebar.Element as Rebar,
                            base.m_layoutRule, base.m_barNumber, base.m_spacing, 0.0, true, true, true);
                    }
                    break;
                default:
                    break;
            }

            // A failed creation path and an unknown status both end here, with an error logged
            // against the current host id.
            if (rebar == null)
            {
                Application.Instance.logError("Error creating Rebar on Element: " + this.m_hostElement.Id.ToString());
                return null;
            }

            return rebar;
        }

        #endregion

        #region private member functions

        private IRebarElement createIRebarElement(Transform xForm)
        {
            RebarHookOrientation[] hookOrientations = new RebarHookOrientation[2];
            // With xForm, every curve is transformed into new lists. Without it, the outer list is
            // new but each inner set is the same list object held in m_curves.
            List<IList<Curve>> curves = xForm == null ? m_curves.Select(set => set).ToList()
                : m_curves.Select(set => (IList<Curve>)set.Select(cv => { var crv = cv.CreateTransformed(xForm); return crv; }).ToList()).ToList();

            Rebar freeFormRebar = null;
            try
            {
                // Each attempt runs in its own sub-transaction, so a failed validation can be
                // rolled back without leaving a partial element in the document.
                using (SubTransaction ts = new SubTransaction(this.m_revitDocument))
                {
                    ts.Start();

                    RebarFreeFormValidationResult validity;

                    freeFormRebar = Rebar.CreateFreeForm(this.m_revitDocument, this.m_rebarType, this.m_hostElement, curves, out validity);

                    // The validation result is checked even when an element is returned; any
                    // result other than Success rolls the element back and clears the reference.
                    if (freeFormRebar == null || validity != RebarFreeFormValidationResult.Success)
                    {
                        Application.Instance.logError("Cannot create rebar using given curves: " + validity.ToString());
                        freeFormRebar = null;
                        ts.RollBack();
                    }
                    else
                    {
                        ts.Commit();
                    }
                }

                // Reached only when the first attempt produced nothing, so at most two
                // CreateFreeForm calls are made.
                if (freeFormRebar == null)
                {
                    // simplified approach
                    using (SubTransaction ts = new SubTransaction(this.m_revitDocument))
                    {
                        ts.Start();

                        RebarFreeFormValidationResult validity;

                        // Each curve set goes through toLines with GeomFunc.ShortCurveTolerance
                        // and then removeCollinerarCurves with 1e-8, and the results form the
                        // input of the second attempt.
                        var newCurves = curves.Select(o => o.toLines(GeomFunc.ShortCurveTolerance, false).removeCollinerarCurves(1e-8)).ToList();
                        freeFormRebar = Rebar.CreateFreeForm(this.m_revitDocument, this.m_rebarType, this.m_hostElement, newCurves, out validity);

                        if (freeFormRebar == null || validity != RebarFreeFormValidationResult.Success)
                        {
                            Application.Instance.logError("Cannot create rebar using simplified curves: " + validity.ToString());
                            freeFormRebar = null;
                            ts.RollBack();
                        }
                        else
                        {
                            Application.Instance.logMessage("Rebar was generated using simplified Curves");
                            ts.Commit();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // After the debug assertion, all curves are flattened across sets and written as
                // direct-shape model curves in the rebar category, so some geometry still appears
                // in the model.
                Debug.rvt_assert(false, ex.Message);

                // create a direct shape model geometry instead
                curves.SelectMany(set => set).createModelCurvesAsDirectShape(this.m_revitDocument, BuiltInCategory.OST_Rebar, 
                    "ApplicationId", "Id_", "");
            }

            IRebarElement rebar = null;
            if (freeFormRebar != null)
            {
                // Hooks are set after the sub-transaction ends: index 0 for the start and 1 for
                // the end, each only when the base class holds a hook type for it.
                if (this.m_startHook != null)
                {
                    freeFormRebar.SetHookTypeId(0, this.m_startHook.Id);
                    freeFormRebar.SetHookOrientation(0, this.m_hookOrientation1);
                }
                if (this.m_endHook != null)
                {
                    freeFormRebar.SetHookTypeId(1, this.m_endHook.Id);
                    freeFormRebar.SetHookOrientation(1, this.m_hookOrientation2);
                }
                rebar = new IRebarElement(freeFormRebar);
            }

            return rebar;
        }

        //https://knowledge.autodesk.com/search-result/caas/CloudHelp/cloudhelp/2016/ENU/Revit-API/Revit_API_Developers_Guide/Revit_Geometric_Elements/Revit_Structural_Elements/Revit_Rebar/Revit_Rebars_with_custom_shapes/Revit_Rebars_create_free_form.htm

        private IRebarElement createIRebarFromServer(Transform xForm)
        {
            // Returns null without touching the document in three cases: the status is not
            // Connected, no GUID is set, or the service does not list the GUID as a registered
            // server.
            if (this.m_sStatus != ServerStatus.Connected || this.m_server == Guid.Empty || !this.m_service.IsRegisteredServerId(this.m_server))
            {
                return null;
            }

            // curves stays null when none were given, and then the server alone defines the bar's
            // geometry.
            List<IList<Curve>> curves = this.m_curves == null ? null : xForm == null ? m_curves.Select(set => set).ToList()
                : m_curves.Select(set => (IList<Curve>)set.Select(cv => { var crv = cv.CreateTransformed(xForm); return crv; }).ToList()).ToList();

            Rebar freeFormRebar = null;
            try
            {
                using (SubTransaction ts = new SubTransaction(this.m_revitDocument))
                {
                    ts.Start();
                    // This overload takes no curves. They are set afterwards through the free-form
                    // accessor, inside the same sub-transaction, so an exception from SetCurves
                    // rolls back the new element as well.
                    freeFormRebar = Rebar.CreateFreeForm(this.m_revitDocument, this.m_server, this.m_rebarType, this.m_hostElement);

                    if (freeFormRebar != null && curves!=null)
                    {
                        freeFormRebar.GetFreeFormAccessor().SetCurves(curves);
                    }
                    ts.Commit();
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false, ex.Message);

                // The element reference is cleared, so no hooks are set and null is returned.
                // Direct-shape curves are written only when curves were given.
                freeFormRebar = null;

                // create a direct shape model geometry instead
                if (curves != null)
                {
                    curves.SelectMany( set => set).createModelCurvesAsDirectShape(this.m_revitDocument, BuiltInCategory.OST_Rebar,
                        "ApplicationId", "Id_", "");
                }
            }

            IRebarElement rebar = null;
            if (freeFormRebar != null)
            {
                if (this.m_startHook != null)
                {
                    freeFormRebar.SetHookTypeId(0, this.m_startHook.Id);
                    freeFormRebar.SetHookOrientation(0, this.m_hookOrientation1);
                }
                if (this.m_endHook != null)
                {
                    freeFormRebar.SetHookTypeId(1, this.m_endHook.Id);
                    freeFormRebar.SetHookOrientation(1, this.m_hookOrientation2);
                }
                rebar = new IRebarElement(freeFormRebar);
            }

            return rebar;
        }


        #endregion

        #region ffr extension data handling
        /// <summary>
        /// getServerType returns FreeForm or Aligned for its two known GUIDs and Unknown for any
        /// other; it never returns None.
        /// </summary>
        public enum RebarFreeFormServerType
        {
            FreeForm = 0,
            Aligned = 1,
            Unknown = 2,
            None = 3
        }
       
        /// <summary>
        /// Maps a server GUID to the position, among custom handles that carry a host-face or cover
        /// constraint, that setRebarConstraints treats as the path start. The two known GUIDs give
        /// 1 and 3; any other GUID gives -1, which no counter value matches.
        /// </summary>
        public static int handleTag4StartOfPath(Guid guid)
        {
            int k = -1;
            if (guid == new Guid("88e37c6b-3ad6-4de3-a610-fcadcbb3021c")) //FreeFormRebarServerData
                k = 1;
            if (guid == new Guid("78ce2a95-71e7-4fe2-96ee-a38554320ea6")) // RebarFreeFormServerAligned
                k = 3;
            return k;
        }

        /// <summary>
        /// End counterpart of handleTag4StartOfPath: the same GUIDs give 2 and 4, so for either
        /// server the end handle directly follows the start handle.
        /// </summary>
        public static int handleTag4EndOfPath(Guid guid)
        {
            int k = -1;
            if (guid == new Guid("88e37c6b-3ad6-4de3-a610-fcadcbb3021c")) // FreeFormRebarServerData
                k = 2;
            if (guid == new Guid("78ce2a95-71e7-4fe2-96ee-a38554320ea6")) // RebarFreeFormServerAligned
                k = 4;
            return k;
        }

        /// <summary>
        /// Copies each preferred host-face or cover constraint of rebar onto the handle of rebarNew
        /// at the same index, shifting the start and end custom handles by distStart and distEnd.
        /// Handles are paired by position, and the loop runs over rebarNew's handle count, so both
        /// bars need their handles in matching order. The constraint object read from rebar is the
        /// one modified and then set.
        /// </summary>
        public static void setRebarConstraints(Rebar rebar, Rebar rebarNew, double distStart, double distEnd, bool isSingle)
        {
            //https://knowledge.autodesk.com/search-result/caas/CloudHelp/cloudhelp/2016/ENU/Revit-API/files/Revit_API_Developers_Guide_Revit_Geometric_Elements_Revit_Structural_Elements_Revit_Rebar_Complex_Rebars_Rebar_Constraint_htm.html

            RebarConstraintsManager mgr = rebar.GetRebarConstraintsManager();
            IList<RebarConstrainedHandle> constraintH = mgr.GetAllHandles();

            Guid guid = rebar.GetFreeFormAccessor().GetServerGUID();
            int nStartTag = handleTag4StartOfPath(guid);
            int nEndTag = handleTag4EndOfPath(guid);

            IList<Curve> paths = rebar.GetFreeFormAccessor().GetCustomDistributionPath();

            RebarConstraintsManager mgrNew = rebarNew.GetRebarConstraintsManager();
            IList<RebarConstrainedHandle> constraintHNew = mgrNew.GetAllHandles();

            // n counts only the custom handles that have a host-face or cover constraint, and it
            // is compared with the start and end tags.
            int n = 0;

            // only change start path and if we have just 1 rebar (ofset is not moved to start position then)
            if (isSingle && RevitFreeFormRebar.getServerType(guid) == RebarFreeFormServerType.Aligned)
            {
                // For a single bar on the aligned server, only the difference is kept, on the
                // larger side. For example, distStart 0.3 and distEnd 0.1 become 0.2 and 0, so
                // only the start handle is shifted, by 0.2.
                if (distStart > distEnd)
                {
                    distStart -= distEnd;
                    distEnd = 0;
                }
                else
                {
                    distEnd -= distStart;
                    distStart = 0;
                }
            }

            for (int i = 0; i < constraintHNew.Count; ++i)
            {
                RebarConstrainedHandle handle = constraintH[i];
                RebarConstrainedHandle handleNew = constraintHNew[i];

                RebarConstraint c = mgr.GetPreferredConstraintOnHandle(handle);
                if (c != null && c.IsToHostFaceOrCover())
                {
                    RebarHandleType tp = handle.GetHandleType();

                    if (tp == RebarHandleType.CustomHandle)
                    {
                        if (n == nStartTag)
                        {
                            double p = c.GetDistanceToTargetCover();
                            // The offset is subtracted from the current cover distance: with p 0.5
                            // and distStart 0.2, the new distance is 0.3.
                            double dist = -(distStart) + p;
                            c.SetDistanceToTargetCover(dist);
                        }

                        if (n == nEndTag)
                        {
                            double p = c.GetDistanceToTargetCover();
                            if (RevitFreeFormRebar.getServerType(guid) == RebarFreeFormServerType.Aligned)
                            {
                                // Aligned end handles get 0.01 added on top of the offset
                                // distance: with p 0.5 and distEnd 0.2, the result is 0.31.
                                double dist = -distEnd + p + 0.01;
                                c.SetDistanceToTargetCover(dist);
                            }
                            else
                            {
                                // we just want a single bar
                                if (!isSingle)
                                {
                                    // On any non-aligned server that reaches here, the end handle
                                    // is shifted only when more than one bar is wanted; a single
                                    // bar keeps its end cover distance.
                                    double dist = -distEnd + p;
                                    c.SetDistanceToTargetCover(dist); 
                                }
                            }
                        }
                        ++n;
                    }

                    // finally set the new constraint
                    mgrNew.SetPreferredConstraintForHandle(handleNew, c);
                }
            }
        }

        /// <summary>
        /// Compares against the same two GUIDs as the handle-tag methods; any other GUID, including
        /// Guid.Empty, gives Unknown.
        /// </summary>
        public static RebarFreeFormServerType getServerType(Guid guid)
        {
            if (guid == new Guid("88e37c6b-3ad6-4de3-a610-fcadcbb3021c")) 
                return RebarFreeFormServerType.FreeForm;
            if (guid == new Guid("78ce2a95-71e7-4fe2-96ee-a38554320ea6"))
                return RebarFreeFormServerType.Aligned;
            return RebarFreeFormServerType.Unknown;
        }

        #endregion
    }
}
