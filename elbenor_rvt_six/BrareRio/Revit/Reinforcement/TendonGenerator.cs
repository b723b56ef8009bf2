/*
 * Turns curves picked in Revit into tendons hosted on a structural element. preprocess must run
 * first and in full. It chooses a bar type and makes sure it is marked as a tendon type, then gets
 * a host from the current selection or a prompt, then prompts for curves. It groups those curves
 * into m_curveSet. createTendon then builds one free-form rebar per group and creates each in the
 * host. IsValid makes createTendon return null when preprocess has not succeeded. The nested
 * filters limit which elements the two prompts accept.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Reinforcement.Dialogs;
using static BrareRio.Revit.Reinforcement.Dialogs.TendonProperties;

namespace BrareRio.Revit.Reinforcement
{
    public class TendonGenerator
    {
        private Document m_revitDocument;
        private UIDocument m_UIDocument;
        private Element m_host;
        private List<RebarBarType> m_rebarTypeSet;
        private RebarBarType m_barType;
        /// <summary>
        /// Each outer entry becomes one tendon, and each inner IList is one curve loop of that
        /// tendon.
        /// </summary>
        private List<List<IList<Curve>>> m_curveSet;
        private TendonPropertiesItem m_data;

        public const string c_tendonSufix = "_Tendon";


        public TendonGenerator(UIDocument revitDoc, TendonPropertiesItem data)
        {
            m_UIDocument = revitDoc;
            m_revitDocument = m_UIDocument.Document;
            m_data = data;
            m_curveSet = new List<List<IList<Curve>>>();
            // Loaded once here, and extended by checkPrestressParameter when it duplicates a type.
            m_rebarTypeSet = ReinforcementHelper.findRebarTypes(m_revitDocument);
        }
        private bool IsValid
        {
            get { return m_barType != null && m_host != null && m_curveSet != null && m_curveSet.Any(); }
        }
        /// <summary>
        /// Failure reasons are appended to the caller's message. This method returns false on the
        /// first failing step and leaves m_curveSet as it was when it fails before the Clear.
        /// </summary>
        public bool preprocess(ref string message)
        {
            // An explicitly selected type wins; otherwise the first type found in the document is
            // used.
            m_barType = m_data.SelectedRebarType ?? m_rebarTypeSet.FirstOrDefault();
            if (m_barType == null)
            {
                message += "No rebar types found in Document";
                return false;
            }
            if (!checkPrestressParameter())
            {
                message += "Cannot mark tendon type as BrareRio Tendon";
                return false;
            }

            List<Curve> curves = null;
            if (!select(ref message, out curves))
                return false;

            m_curveSet.Clear();

            if (m_data.Single)
            {
                // Single mode tries to join the curves into one chain. A null result means they do
                // not form a contiguous chain.
                var contiguousCurves = CurveGeometryHelper.makeContiguous(curves);
                if (contiguousCurves == null)
                {
                    var res = Common.getWarningRespond("Curves are not Contiguous", "BrareRio: Tendon Generator", TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        "Create one Tendon for each curve?", "");
                    if (res == TaskDialogResult.No)
                        return false;

                    // When the user agrees, every curve becomes its own tendon with one loop. For
                    // example, curves a, b and c give [[a]], [[b]] and [[c]].
                    curves.ForEach(cv => m_curveSet.Add(new List<IList<Curve>>(1) { new List<Curve>(1) { cv } }));
                }
                else
                    m_curveSet.Add(new List<IList<Curve>>(1) { contiguousCurves });
            }
            else
            {
                // Outside single mode, all curves go into one tendon, each as its own loop. For
                // example, a, b and c give one entry [[a], [b], [c]].
                var loops = new List<IList<Curve>>();
                curves.ForEach(cv => loops.Add(new List<Curve>(1) { cv }));
                m_curveSet.Add(loops);
            }

            return true;
        }
        private bool select(ref string message, out List<Curve> curves)
        {
            // The host is chosen before the curves, so cancelling the host prompt stops the
            // process before any curve prompt appears.
            m_host = filterElements(m_UIDocument.Selection.GetElementIds());
            if (m_host == null)
            {
                curves = null;
                message += "Not any Host element";
                return false;
            }
            curves = getCurves();
            // Both a cancelled curve prompt (null) and an empty pick end up here.
            if (curves == null || !curves.Any())
            {
                message += "No curve selected";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Makes sure the document has the tendon parameter and that m_barType is a type marked as
        /// a tendon. A type that is not yet a tendon is replaced by a copy named with the suffix.
        /// For example, "T12" becomes "T12__Tendon", because the format adds an underscore and the
        /// suffix already starts with one.
        /// </summary>
        private bool checkPrestressParameter()
        {
            if (!PrestressHelper.createTendonParameter(m_revitDocument))
                return false;

            bool isTendon = PrestressHelper.isTendon(m_barType);
            if (isTendon)
                return true;

            string name = $"{m_barType.Name}_{c_tendonSufix}";

            // Reuses a copy with that name if one already exists, so repeated runs do not keep
            // duplicating the type. A new copy is added to m_rebarTypeSet so later calls find it.
            if (!m_rebarTypeSet.Any(tp => tp.Name == name))
            {
                m_barType = m_barType.Duplicate(name) as RebarBarType;
                m_rebarTypeSet.Add(m_barType);
            }
            else
                m_barType = m_rebarTypeSet.First(tp => tp.Name == name);

            return PrestressHelper.markAsTendon(m_barType);
        }
        private List<RevitRebar> createRebarDefinition(List<IList<Curve>> set)
        {
            List<RevitRebar> rebarSet = new List<RevitRebar>();
            ConfigRebarCreationWindow.ConfigRebarCreationItem rebarConfig;
            UserDictionaryAccess access = new UserDictionaryAccess(m_revitDocument);
            access.deserializeFromDictionary(ConfigRebarCreationWindow.ConfigRebarCreationItem.Sof_Key, out rebarConfig);
            if (rebarConfig == null)
                rebarConfig = new ConfigRebarCreationWindow.ConfigRebarCreationItem();

             double approximationTolerance = rebarConfig.CurveApproximation.UseRel
                    ? rebarConfig.CurveApproximation.LOD
                    : rebarConfig.CurveApproximation.RawAbsoluteTol;

            foreach (var loop in set)
            {
                var rebarCurves = loop.toBasicCurves(approximationTolerance, rebarConfig.CurveApproximation.UseRel);

                if (loop.Count == 1 || GeomFunc.areCurvesCoplanar(loop))
                {
                    var tmpCurves = loop.ToList();
                    var normal = ReinforcementHelper.assignBarNormal(tmpCurves);
                    var normalLine = Line.CreateBound(XYZ.Zero, normal);
                    if (rebarCurves.Count == loop.Count)
                    {
                        if (ReinforcementHelper.canCreateRebar(rebarCurves))
                        {
                            var rebar = new RevitRebar(m_revitDocument, m_host, null, m_barType, rebarCurves, normalLine, normal, m_barType.BarDiameter, 1, RebarLayoutRule.Single, 1, RebarStyle.Standard);
                            rebarSet.Add(rebar);
                            continue;
                        }
                    }
                }

                var iRebar = new RevitSingleIRebar(m_revitDocument, m_host, m_barType, rebarCurves, m_barType .BarDiameter, 1, 1, RebarStyle.Standard, rebarConfig.IncludeFillets);
                rebarSet.Add(iRebar);
            }

            return rebarSet;
        }

        /// <summary>
        /// A returned list may be shorter than m_curveSet, because groups whose creation returns
        /// null are dropped.
        /// </summary>
        public List<IRebarElement> createTendon()
        {
            if (!IsValid)
                return null;

            List<RevitRebar> rebarSet = new List<RevitRebar>();
            foreach (var set in m_curveSet)
            {
                var tendon = new RevitFreeFormRebar(m_revitDocument, m_host, m_barType, set, RebarLayoutRule.Single, RebarStyle.Standard);
                rebarSet.Add(tendon);
            }

            var iRebarSet = new List<IRebarElement>();
            foreach (var rebar in rebarSet)
            {
                var createdIRebar = rebar.createIRebarInHost(null);
                if (createdIRebar != null)
                    iRebarSet.Add(createdIRebar);
            }

            return iRebarSet;
        }

        /// <summary>
        /// Collects curves from three kinds of picked element. For model curve elements it takes
        /// the geometry curve. For DirectShapes it takes the top-level curve geometry objects. For
        /// rebar containers it takes the centerline curves of each item, with hooks and bend radii
        /// suppressed. Any other element adds nothing.
        /// </summary>
        private List<Curve> getCurves()
        {
            List<Element> modelLineSet = selectModelLineElement();

            if (modelLineSet == null)
                return null;

            var modelCurveSet = new List<Curve>();
            var options = new Options();
            foreach (var modelLine in modelLineSet)
            {
                if (modelLine is CurveElement cve)
                    modelCurveSet.Add(cve.GeometryCurve);
                else if (modelLine is DirectShape)
                {
                    foreach (var obj in modelLine.get_Geometry(options))
                    {
                        if (obj is Curve)
                            modelCurveSet.Add(obj as Curve);
                    }
                }
                else if (modelLine is RebarContainer rContainer)
                {
                    foreach (RebarContainerItem item in rContainer)
                        modelCurveSet.AddRange(item.GetCenterlineCurves(false, true, true));
                }
            }

            return modelCurveSet;
        }
        private List<Element> selectModelLineElement()
        {
            // Any exception from the pick, including a user cancel, gives null.
            var validity = new CurveSelectionFilter();
            IList<Reference> selectedReference;
            try
            {
                using (var assistant = new SelectionAssistant(m_UIDocument))
                    selectedReference = assistant.PickObjects(ObjectType.Element, validity, "Select Curves", true);
            }
            catch (System.Exception)
            {
                return null;
            }

            var selectedElements = new List<Element>();
            foreach (var r in selectedReference)
            {
                // References that do not resolve to an element are skipped.
                var e = DocumentHelper.getElement(m_revitDocument, r);
                if (e != null)
                    selectedElements.Add(e);

            }
            return selectedElements;
        }
        /// <summary>
        /// Uses the first preselected element that is a valid host. The user is prompted only when
        /// nothing is preselected, so a selection that holds no valid host gives null without a
        /// prompt.
        /// </summary>
        private Element filterElements(ICollection<ElementId> selectedElementIds)
        {
            if (selectedElementIds.Count == 0)
                return selectElement();

            foreach (var id in selectedElementIds)
            {
                var e = DocumentHelper.getElement(m_revitDocument, id);
                if (e != null &&
                    HostSelectionFilter.isValidElement(e))
                    return e;
            }

            return null;
        }
        private Element selectElement()
        {
            var validity = new HostSelectionFilter();
            Reference selectedElement = null;
            try
            {
                selectedElement = m_UIDocument.Selection.PickObject(ObjectType.Element, validity, "Select Host Element");
            }
            catch (System.Exception ex)
            {
                // A user cancel returns null, while other exceptions fall through with a null
                // reference.
                if (ex is OperationCanceledException)
                    return null;
            }
            var ele = DocumentHelper.getElement(m_revitDocument, selectedElement);

            return ele;
        }

        /// <summary>
        /// Accepts lines, generic models and rebar-category elements, but rejects Rebar instances,
        /// so only other rebar-category elements such as containers pass. The OR filter is static
        /// and shared by every instance.
        /// </summary>
        private class CurveSelectionFilter : ISelectionFilter
        {
            private static LogicalOrFilter m_validationFilter = new LogicalOrFilter(new List<ElementFilter>()
            {
                new ElementCategoryFilter(BuiltInCategory.OST_Lines),
                new ElementCategoryFilter(BuiltInCategory.OST_GenericModel),
                new ElementCategoryFilter(BuiltInCategory.OST_Rebar), // Rebar Containers
            });

            public bool AllowElement(Element elem)
            {
                return isValidElement(elem);
            }
            public bool AllowReference(Reference r, XYZ p)
            {
                // References are resolved against the application's current document, not against
                // a document passed to the generator.
                var doc = (Application.Instance.RevitDocument);
                var e = DocumentHelper.getElement(doc, r);
                return e != null && isValidElement(e);
            }
            public static bool isValidElement(Element tmpElem)
            {
                return m_validationFilter.PassesFilter(tmpElem) &&
                    !(tmpElem is Autodesk.Revit.DB.Structure.Rebar);
            }
        }
        /// <summary>
        /// Public so that filterElements can check preselected elements with the same rule the
        /// prompt uses. AllowReference accepts every reference, so only AllowElement restricts the
        /// pick.
        /// </summary>
        public class HostSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                bool isElementValid = false;
                isElementValid = isValidElement(elem);
                return isElementValid;
            }
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }

            public static bool isValidElement(Element tmpElem)
            {
                return tmpElem != null &&
                       RebarHostData.IsValidHost(tmpElem);
            }
        }
    }
}
