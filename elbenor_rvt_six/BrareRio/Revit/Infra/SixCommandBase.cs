/*
 * Provides the command scaffolding for the infrastructure extension. A license gate can show a
 * dialog before a command runs. A select, preprocess, run, postprocess pipeline wraps the run step
 * in a transaction, and a read-only variant drops that transaction. A generic command places
 * adaptive components along picked model edges: select picks a family and edges and joins their
 * curves, preprocess gathers profiles, saves each chosen family to a working folder and defines
 * the component, run builds the model, and finalize deletes generated .rfa files. Later steps read
 * fields set by earlier ones, so the call order matters.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.Analysis;
using BrareRio.Revit.Dialogs;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.Revit.LicenseManager;
using static BrareRio.ResourceProvider;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Adds the license gate to the base external command; the application name, warning threshold
    /// and store page targets it needs are kept in its static fields.
    /// </summary>
    public abstract class SixCommandBase : ExternalCommandBase
    {
        /// <summary>
        /// Returns true only when the status ends up OK. The dialog opens when the status is not
        /// OK, or, once per process, when Common.hasExpired reports true for the date with the
        /// s_expirationDaysWarning threshold even though the license is valid.
        /// </summary>
        protected override bool checkLicense(ref string message)
        {
            // Filled by the license manager through the ref parameter and handed to the dialog for
            // display.
            string date = string.Empty;
            LicenseStatus status = checkLicense(ref message, ref date);
            if (status != LicenseStatus.LICENSE_OK ||
                (!s_expirationWarningShown && Common.hasExpired(date, s_expirationDaysWarning)))
            {
                // The dialog gets callbacks for logging out, starting the update tool and
                // re-running the check, so it can act without referring back to this class.
                var data = new LicenseInfoWindowData()
                {
                    appName = InfraResources.Instance.Provider.GetString("SIX_APP_NAME_LONG", s_appName),
                    text = message,
                    date = date,
                    logOut = logout,
                    callLicenseUpdate = LicenseUpdateCmd.runLicenseUpdateTool,
                    checkLicense = retryCheckLicense,
                    licStatus = status
                };
                // The text now travels inside the dialog data; clearing it means it is shown
                // through the dialog instead of also being returned through the ref parameter.
                message = string.Empty;
                // Set before the dialog is shown, so the early expiry warning appears at most once
                // even when the user simply closes the dialog.
                s_expirationWarningShown = true;
                var licWindow = new LicenseInfoWindow(data, null, RevitAddin.Infra)
                {
                    Link = s_link,
                    LinkDe = s_linkDe
                };
                // Makes the Revit main window the owner before the dialog is shown modally.
                WindowHandle.setRevitAsOwner(licWindow);
                var ret = licWindow.ShowDialog();
                // A true dialog result counts as a valid license, for example after a successful
                // retry inside the dialog; false or null keeps the status found above.
                if (ret.HasValue && ret.Value) status = LicenseStatus.LICENSE_OK;
            }
            // In the warning-only case the status was already OK, so the command continues however
            // the dialog was closed.
            return status == LicenseStatus.LICENSE_OK;
        }

        /// <summary>
        /// Creates a new license manager for the given application, which may be null, on each call
        /// and passes message and date through by reference.
        /// </summary>
        internal static LicenseStatus checkLicense(ref string message, ref string date, UIApplication revitApp = null, bool retry = false)
        {
            var licenseManager = BrareRio.Revit.Entitlement.LicenseManagerInfra.Create(revitApp);
            var ret = licenseManager.checkLicense(ref message, ref date, false);
            return ret;
        }

        /// <summary>
        /// Its signature matches the dialog's checkLicense callback; it forwards to checkLicense
        /// with retry set to true.
        /// </summary>
        internal static LicenseStatus retryCheckLicense(ref string message, ref string date, UIApplication revitApp = null)
        {
            return checkLicense(ref message, ref date, revitApp, true);
        }

        /// <summary>
        /// Used as the dialog's logOut callback; it creates a license manager without an
        /// application and logs out.
        /// </summary>
        private static void logout()
        {
            var licenseManager = BrareRio.Revit.Entitlement.LicenseManagerInfra.Create(null);
            licenseManager.logOut();
        }

        internal const string s_appName = "BrareRio Infrastructure Extension";

        /// <summary>
        /// Day count passed to Common.hasExpired to decide whether the early expiry warning is due.
        /// </summary>
        internal const int s_expirationDaysWarning = 20;
        /// <summary>
        /// Static, so it is shared by every command derived from this class for the life of the
        /// process.
        /// </summary>
        internal static bool s_expirationWarningShown = false;

        private const string s_link = "https://apps.autodesk.com/RVT/en/Detail/Index?id=5114654136970817571&appLang=en&os=Win64";
        private const string s_linkDe = "https://apps.autodesk.com/RVT/en/Detail/Index?id=5114654136970817571&os=Win64&appLang=de";
    }

    /// <summary>
    /// Template for commands that change the document; derived classes supply select and run and
    /// may override the other steps.
    /// </summary>
    public abstract class InfraExtraCommand : SixCommandBase
    {
        /// <summary>
        /// Caches the application, document and active view, then calls select, preprocess, run
        /// inside an InfraImportTransaction, and postprocess. A result other than Succeeded from
        /// select or preprocess returns at once, before any transaction is opened.
        /// </summary>
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            m_app = cmdData.Application.Application;
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;
            m_hView = m_revitDocument.ActiveView;

            Result ret;
            try
            {
                ret = select(ref message);
                if (ret != Result.Succeeded)
                    return ret;

                ret = preprocess(ref message);
                if (ret != Result.Succeeded) return ret;

                using (var t = new InfraImportTransaction(m_revitDocument, "InfraExtension"))
                {
                    var ts = t.Start();
                    ret = run(ref message);
                    // A failed run rolls back so partial edits are discarded; a successful run
                    // whose commit ends in Error or RolledBack is still reported as Failed.
                    if (ret != Result.Succeeded) ts = t.RollBack();
                    else
                    {
                        ts = t.Commit();
                    }
                    if (ts == TransactionStatus.Error || ts == TransactionStatus.RolledBack)
                        ret = Result.Failed;
                }

                // postprocess runs only after the transaction has been closed and committed.
                if (ret == Result.Succeeded)
                    postprocess();
            }
            catch (Exception ex)
            {
                // Any exception from any step becomes Failed; localized text plus the exception
                // message is appended for the user, and the full stack trace goes to the log.
                ret = Result.Failed;
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_EXECUTION_NOT_COMPLETED") + " " + ex.Message;
                Application.Instance.logError("InfraX: " + ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // Runs on every path, including early returns from select or preprocess and
                // exceptions.
                finalize();
            }

            return ret;
        }

        /// <summary>
        /// Performs the document changes; called while the transaction is open.
        /// </summary>
        protected abstract Result run(ref string message);

        /// <summary>
        /// First step; anything other than Succeeded stops the command before preprocess.
        /// </summary>
        protected abstract Result select(ref string message);

        /// <summary>
        /// Runs before the transaction is opened; the default lets the command continue.
        /// </summary>
        protected virtual Result preprocess(ref string message)
        {
            return Result.Succeeded;
        }

        protected virtual void postprocess() { }

        protected virtual void finalize() { }

        protected Autodesk.Revit.ApplicationServices.Application m_app;

        protected Autodesk.Revit.DB.Document m_revitDocument;

        protected UIDocument m_UIDocument;

        protected View m_hView;

        /// <summary>
        /// Set by AdaptiveComponentOnEdge to the element of the first valid picked edge; its name
        /// is used for the created family.
        /// </summary>
        protected Element m_element;
    }

    /// <summary>
    /// Same pipeline as InfraExtraCommand, but run is called directly without opening a
    /// transaction, and the full command data is kept for derived commands.
    /// </summary>
    public abstract class InfraReadOnlyCommand : InfraExtraCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            m_app = cmdData.Application.Application;
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;
            m_hView = m_revitDocument.ActiveView;
            m_externalCommandData = cmdData;

            Result ret;
            try
            {
                ret = select(ref message);
                if (ret != Result.Succeeded)
                    return ret;

                ret = preprocess(ref message);
                if (ret != Result.Succeeded)
                    return ret;

                // No transaction is opened here, so run executes outside one.
                ret = run(ref message);
                if (ret == Result.Succeeded)
                    postprocess();
            }
            catch (Exception ex)
            {
                ret = Result.Failed;
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_EXECUTION_NOT_COMPLETED") + " " + ex.Message;
                Application.Instance.logError("InfraX: " + ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                finalize();
            }

            return ret;
        }

        protected ExternalCommandData m_externalCommandData;
    }

    /// <summary>
    /// Generic command that places adaptive components of type Acomponent along one or more picked
    /// edges.
    /// </summary>
    public abstract class AdaptiveComponentOnEdge<Acomponent> : InfraExtraCommand
          where Acomponent : AdaptiveComponentLocation
    {
        /// <summary>
        /// Pairs a chosen family symbol with named numeric values that are written into its family
        /// document before that document is saved.
        /// </summary>
        protected class AdaptiveFamily
        {
            public FamilySymbol Family;
            public Dictionary<string, double> Parameters;
        }

        /// <summary>
        /// Combined path through all picked edges; built in select and used in getTargetProfiles to
        /// order profiles by their projection.
        /// </summary>
        protected Geometry.IGeoCurve m_curve;

        /// <summary>
        /// Picked edges, each with its element, transform and curve in model coordinates.
        /// </summary>
        protected List<PlacementEdge> m_edgs;

        protected AdaptiveComponentOnCurve<Acomponent> m_component;

        protected List<AdaptiveFamily> m_componentFamilies;

        /// <summary>
        /// Passed to GeometryAnalyser.create for each edge; it stays 0 unless a derived class sets
        /// it.
        /// </summary>
        protected double m_interpolationDistance;

        /// <summary>
        /// Tolerance for reordering curves into a contiguous path and for the profile cleanup
        /// helpers.
        /// </summary>
        protected const double c_tol = 0.0001;

        protected double? m_offset;

        protected Material m_material;

        /// <summary>
        /// Cancelled when the family document is not an adaptive component family or when no family
        /// data is returned; Failed when no candidate families exist, no edges are picked or the
        /// edges cannot be joined.
        /// </summary>
        protected override Result select(ref string message)
        {
            if (m_revitDocument.IsFamilyDocument &&
                !AdaptiveComponentFamilyUtils.IsAdaptiveComponentFamily(m_revitDocument.OwnerFamily))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_FAMILY");
                return Result.Cancelled;
            }


            var families = getAdaptiveFamilies();
            if (!families.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_NO_FAMILY");
                return Result.Failed;
            }

            var familyData = getFamilyData(families);
            if (familyData == null)
                return Result.Cancelled;

            // Entries are appended rather than replaced, and preprocess saves one family file for
            // each entry in the list.
            if (m_componentFamilies == null)
                m_componentFamilies = new List<AdaptiveFamily>();
            m_componentFamilies.Add(new AdaptiveFamily()
            {
                Family = familyData.SelectedFamily,
                Parameters = familyData.FamilyParameters
            });

            // The material is only taken when the returned data is ParapetData; otherwise
            // m_material keeps its previous value.
            ParapetData parapetData;
            if ((parapetData = familyData as ParapetData) != null)
                m_material = parapetData.SelectedMaterial;

            m_edgs = selectEdge();
            if (m_edgs == null) return Result.Failed;

            // The curves are first joined in picking order; if that gives null they are reordered
            // to meet within c_tol and joined by parts, so edges picked as B, A, C that connect as
            // A, B, C still form one path.
            m_curve = Geometry.PolyCurve.create(m_edgs.Select(edg => edg.Curve).ToList());
            if (m_curve == null)
            {
                //may have a wrong order in elements.
                var curvesReOrder = DBUtils.CurveGeometryHelper.makeContiguous(m_edgs.Select(edg => edg.Curve).ToList(), c_tol);
                if (curvesReOrder != null)
                    m_curve = Geometry.CurveByParts.create(curvesReOrder);
                if (m_curve == null)
                {
                    message = InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_INVALID_EDGES");
                    return Result.Failed;
                }
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Needs the edges and families recorded by select. It collects profiles, saves one
        /// loadable family file per recorded family, then defines the component; any failure stops
        /// with Failed.
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            List<AxisSection> sections = getTargetProfiles();
            if (sections == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_PROFILES_NOT_FOUND");
                return Result.Failed;
            }

            var profiles = new List<Tuple<string, string>>();
            foreach (var fam in m_componentFamilies)
            {
                var name = generateLoadableProfile(fam);
                // generateLoadableProfile returns a null path on any failure, which is what this
                // check detects.
                if (string.IsNullOrEmpty(name.Item1))
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_NO_ACCESS_PROFILES");
                    return Result.Failed;
                }
                // Each tuple holds the saved .rfa path and the family type name.
                profiles.Add(Tuple.Create(name.Item1, name.Item2));
            }

            return defineComponent(sections, profiles, ref message);
        }

        /// <summary>
        /// Runs after every execution, successful or not, so generated family files are removed
        /// each time.
        /// </summary>
        protected override void finalize()
        {
            clearData();
        }

        /// <summary>
        /// Three steps must all succeed: build the component from the sections and saved profiles,
        /// compute its adaptive geometry, then create the family named after m_element. Each
        /// failure appends a localized message ending with getComponentName.
        /// </summary>
        protected virtual Result defineComponent(List<AxisSection> sections, List<Tuple<string, string>> profiles, ref string message)
        {
            m_component = createComponent(sections, profiles);

            if (m_component == null)
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_DEFINE")} {getComponentName()}.";
                return Result.Failed;
            }
            if (!m_component.defineAdaptiveGeometry())
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_DEFINE")} {getComponentName()} locations.";
                return Result.Failed;
            }

            var ret = m_component.createFamily(m_app, m_revitDocument, m_element.Name);
            if (!ret)
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_CREATE")} {getComponentName()} Family.";
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Called inside the transaction opened by InfraExtraCommand; it places the model for the
        /// family defined in preprocess.
        /// </summary>
        protected override Result run(ref string message)
        {
            var ret = m_component.createModel();
            if (!ret)
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_CREATE")} {getComponentName()} Model";
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Deletes only writable .rfa files in the document's working directory that
        /// GeometryEditor.isGeometryEditor does not flag; other files and subfolders stay. Errors
        /// are logged and swallowed, so cleanup does not change the command result.
        /// </summary>
        public void clearData()
        {
            try
            {
                var workingDir = InfraExtension.getWorkingDirectory(m_revitDocument);
                if (!Directory.Exists(workingDir)) return;

                var dirInfo = new DirectoryInfo(workingDir);
                var files = dirInfo.GetFiles();
                foreach (var file in files)
                {
                    if (!file.IsReadOnly && file.Extension == ".rfa" && !GeometryEditor.isGeometryEditor(file.Name))
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Instance.logError($"Cannot clean Working Directory: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns null when nothing is picked, when a reference's element cannot be resolved, or
        /// when no picked edge is valid; edges that fail IsValid are skipped without a message.
        /// </summary>
        private List<PlacementEdge> selectEdge()
        {
            var selectionFilter = new EdgeSelectionFilter();
            var sh = new SelectionAssistant(m_UIDocument);
            var hrec = sh.PickObjects(ObjectType.Edge, selectionFilter, InfraResources.Instance.Provider.GetString("SIX_CREATE_COMPONENT_SELECT_EDGES"), false);
            if (hrec == null || !hrec.Any())
                return null;

            var edgs = new List<PlacementEdge>();

            foreach (var r in hrec)
            {
                var e = DBUtils.DocumentHelper.getElement(m_revitDocument, r);
                if (e == null)
                    return null;

                var placementData = new PlacementEdge()
                {
                    Element = e,
                    SourceType = GeometryAnalyser.defineSourceType(e),
                    Xform = (e is FamilyInstance) ? (e as FamilyInstance).GetTotalTransform() : Transform.Identity,
                    Edg = e.GetGeometryObjectFromReference(r) as Edge
                };

                if (placementData.IsValid)
                {
                    // The edge curve is transformed into model coordinates, so edges from
                    // different instances can be joined into one path.
                    placementData.Curve = placementData.Edg.AsCurve().CreateTransformed(placementData.Xform);

                    edgs.Add(placementData);
                }
            }

            if (!edgs.Any()) return null; //no valids elements selected by user

            // This element's name is later given to the family created in defineComponent.
            m_element = edgs.First().Element;

            return edgs;
        }

        /// <summary>
        /// Opens the family for editing, applies parameter values, saves a copy named after the
        /// family in the working directory (for a family named Rail, Rail.rfa there), overwriting
        /// any file and keeping one backup. Any exception is logged and yields a null path.
        /// </summary>
        private Tuple<string, string> generateLoadableProfile(AdaptiveFamily fam)
        {
            const string ext = ".rfa";
            var targetFile = Path.Combine(InfraExtension.getWorkingDirectory(m_app), fam.Family.FamilyName) + ext;

            try
            {
                var fdm = new DBUtils.FamilyDocumentManager();
                Document fDoc = null;
                // The failure processor is active only while the family document is being opened.
                using (var warningGuard = new InfraApplicationFailureProcessor(m_revitDocument.Application))
                {
                    fDoc = fdm.editFamily(m_revitDocument, fam.Family.Family);
                }
                if (fam.Parameters != null && fam.Parameters.Any())
                    updateProfileParameters(fDoc, fam);

                SaveAsOptions options = new SaveAsOptions();
                options.OverwriteExistingFile = true;
                options.MaximumBackups = 1;
                fDoc.SaveAs(targetFile, options);

                // Closed without saving because SaveAs has already written the file.
                fDoc.Close(false);
            }
            catch
            {
                Application.Instance.logError("Cannot generate loadable family document.");
                targetFile = null;
            }

            return new Tuple<string, string>(targetFile, fam.Family.Name);
        }

        /// <summary>
        /// Makes the type named like the symbol current, creating it if absent, then sets each
        /// double parameter whose value differs by more than 1e-8. Missing or non-double parameters
        /// are skipped. Commits only if a value changed; otherwise rolls back, which also discards
        /// a type created above.
        /// </summary>
        private void updateProfileParameters(Document fDoc, AdaptiveFamily fam)
        {
            using (var transaction = new Transaction(fDoc, "updateProfileParameters"))
            {
                transaction.Start();
                var familyManager = fDoc.FamilyManager;
                if (familyManager.CurrentType == null || familyManager.CurrentType.Name != fam.Family.Name)
                {
                    var fType = InfraExtension.getFamilyType(familyManager, fam.Family);
                    if (fType == null)
                        fType = familyManager.NewType(fam.Family.Name);
                    familyManager.CurrentType = fType;
                }

                bool updated = false;
                foreach (var item in fam.Parameters)
                {
                    var parameter = familyManager.get_Parameter(item.Key);
                    if (parameter == null || parameter.StorageType != StorageType.Double)
                        continue;

                    var currValue = familyManager.CurrentType.AsDouble(parameter);
                    if (!Utils.Math.isEqual(currValue.Value, item.Value, 1e-8))
                    {
                        familyManager.Set(parameter, item.Value);
                        updated = true;
                    }
                }

                if (updated)
                    transaction.Commit();
                else
                    transaction.RollBack();
            }
        }

        protected abstract List<Family> getAdaptiveFamilies();
        /// <summary>
        /// A null result makes select return Cancelled.
        /// </summary>
        protected abstract FamilyInteractionData getFamilyData(List<Family> families);
        protected abstract AdaptiveComponentOnCurve<Acomponent> createComponent(List<AxisSection> sections, List<Tuple<string, string>> components);
        protected abstract string getComponentName();

        /// <summary>
        /// Returns null when any analyser cannot be created or fewer than two profiles are found.
        /// With one edge, profiles keep the analyser order. With several, each origin is projected
        /// onto m_curve, profiles that fail to project are dropped, and the rest are sorted,
        /// adjusted to tolerance and stripped of self-intersecting sections.
        /// </summary>
        public List<AxisSection> getTargetProfiles()
        {
            List<AxisSection> allCs = new List<AxisSection>();

            foreach (var edg in m_edgs)
            {
                GeometryAnalyser gAnalyser = GeometryAnalyser.create(edg.Element, Geometry.RvtCurve.create(edg.Curve), m_interpolationDistance);
                if (gAnalyser == null)
                    return null;

                var cs = gAnalyser.getProfiles();
                if (cs != null && cs.Any())
                {
                    allCs.AddRange(cs);
                }
            }

            if (allCs.Count < 2)
                return null;

            if (m_edgs.Count == 1)
                return allCs;

            //the profiles must be resorted!
            var proInfoList = allCs.Select(it =>
            {
                double projection;
                if (!m_curve.project(it.Origin, out projection))
                    return null;
                return new { p = projection, cs = it };
            }).Where(it => it != null).ToList();

            if (!proInfoList.Any())
                return null;

            // Sorted by projection along the combined curve, so projections 5, 0 and 10 give the
            // order 0, 5, 10; duplicates are not removed at this step.
            var distinctProfiles = proInfoList.OrderBy(it => it.p).Select(it => it.cs).ToList();
            var csChecked = StructuralHelper.preprocessAccordingRevitCurveTolerance(distinctProfiles, c_tol);
            allCs = StructuralHelper.removeSelfIntersectingSections(csChecked, c_tol);
            return allCs;
        }

        /// <summary>
        /// In family documents only GenericForm elements can be picked. In projects, family
        /// instances, floors, walls and qualifying DirectShapes can be picked. References must be
        /// linear, so only edges pass.
        /// </summary>
        private class EdgeSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                if (elem == null) return false;
                if (elem.Document.IsFamilyDocument) //special case to support the placement over the Geometry Editors
                    return (elem is GenericForm);

                if (elem is FamilyInstance || elem is Floor || elem is Wall) //All Types that has an underling total transformation and the original type are different.
                    return true;

                if (elem is DirectShape) //Check if it is an imported file from an desktop model.
                {
                    // A DirectShape qualifies when it carries the analysis application id or its
                    // category id is in s_validCategories.
                    return ((elem as DirectShape).ApplicationId == BrareRio.Analysis.StructuralHelper.s_AppID ||
                            s_validCategories.Contains((elem as DirectShape).Category.Id.IntegerValue));
                }

                return false;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return (r != null && r.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_LINEAR);
            }

            /// <summary>
            /// Compared with the DirectShape category's integer id; built-in categories are listed
            /// by name, and further category ids are listed as raw numbers.
            /// </summary>
            static readonly HashSet<int> s_validCategories = new HashSet<int>() { ((int)BuiltInCategory.OST_StructuralFraming),
                ((int)BuiltInCategory.OST_GenericModel),
                ((int)BuiltInCategory.OST_StructuralFoundation),
                ((int)BuiltInCategory.OST_StructuralTruss),
                ((int)BuiltInCategory.OST_StructuralStiffener),
                -2006137,
                -2006134,
                -2006133,
                -2006135,
                -2006131,
                -2006136,
                ((int)BuiltInCategory.OST_StructuralColumns),
                -2006130,
                -2006138,
                -2006132,
            };
        }
    }
}
