/*
 * Static helpers that collect reinforcement from a Revit document, find the host of each
 * reinforcement element, check and prepare views, and write parameter values onto rebar
 * containers. Each getAll... collector runs a class filter over the whole document.
 * getAllReinforcements2 joins several collectors, and getAllReinforcementInHost passes each result
 * through getRebarHostId and keeps the ones whose host matches. Get3DView4RCD and the
 * setContainerParameter overloads change the document, so like any Revit edit they have to run
 * inside an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Reinforcement
{
    // this class is only here to give the public (not encapsulated) static functions a common name
    public class RCD_Utils_Base
    {
        /// <summary>
        /// Gets the host id from getRebarHostId and loads the element from the input's own
        /// document; returns null when no id could be determined.
        /// </summary>
        public static Element getRebarHost(Element elem)
        {
            ElementId hostId = getRebarHostId(elem);
            if (hostId != null)
            {
                return elem.Document.GetElement(hostId);
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so only the seven listed classes match and any
        /// other element returns null. Rebar, RebarInSystem and RebarContainer report their host
        /// directly, fabric elements expose it as a property, and path and area reinforcement take
        /// it from a member bar.
        /// </summary>
        public static ElementId getRebarHostId(Element elem)
        {
            ElementId hostId = null;
            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;
                hostId = rebar.GetHostId();
            }
            else if(elem.GetType() == typeof(RebarInSystem))
            {
                RebarInSystem rebar = elem as RebarInSystem;
                hostId = rebar.GetHostId();
            }
            else if(elem.GetType() == typeof(RebarContainer))
            {
                RebarContainer rebar = elem as RebarContainer;
                hostId = rebar.GetHostId();
            }
            else if (elem.GetType() == typeof(PathReinforcement))
            {
                PathReinforcement rebar = elem as PathReinforcement;
                IList<ElementId> rebarIds = rebar.GetRebarInSystemIds();
                // Only the first RebarInSystem member is read, and its host stands for the whole
                // system; a system with no members leaves hostId null.
                if (rebarIds.Count > 0)
                {
                    RebarInSystem rebarInSystem = elem.Document.GetElement(rebarIds[0]) as RebarInSystem;
                    hostId = rebarInSystem.GetHostId();
                }
            }
            else if (elem.GetType() == typeof(AreaReinforcement))
            {
                AreaReinforcement rebar = elem as AreaReinforcement;
                IList<ElementId> rebarIds = rebar.GetRebarInSystemIds();
                if (rebarIds.Count > 0)
                {
                    RebarInSystem rebarInSystem = elem.Document.GetElement(rebarIds[0]) as RebarInSystem;
                    hostId = rebarInSystem.GetHostId();
                }
            }
            else if (elem.GetType() == typeof(FabricArea))
            {
                FabricArea rebar = elem as FabricArea;
                hostId = rebar.HostId;
            }
            else if (elem.GetType() == typeof(FabricSheet))
            {
                FabricSheet rebar = elem as FabricSheet;
                hostId = rebar.HostId;
            }

            return hostId;
        }

        public static ICollection<Element> getAllRebars(Document rvtDoc)
        {
            // Each collector here scans the whole document and copies the matches into a list with
            // ToElements, so elements added later are not included.
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(Rebar)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllWWMs(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(FabricSheet)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllWWMs2(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(FabricSheet)).ToElements();

            // Keeps only sheets whose FabricAreaOwnerId is InvalidElementId, meaning sheets not
            // generated by a fabric area. getAllReinforcements2 then lists the owning FabricArea
            // once instead of each of its sheets.
            return eleList.Where(o => ((FabricSheet)o).FabricAreaOwnerId == ElementId.InvalidElementId).ToList();
        }

        public static ICollection<Element> getAllFabricAreas(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(FabricArea)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllAreaReinforcements(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(AreaReinforcement)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllPathReinforcements(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(PathReinforcement)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllRebarInSystemsReinforcements(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(RebarInSystem)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllRebarContainers(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(RebarContainer)).ToElements();

            return eleList;
        }

        public static ICollection<Element> getAllRebarCouplers(Document rvtDoc)
        {
            // Couplers are filtered by both class and coupler category through the Filtering
            // helper.
            var eleList = Filtering.getElementsOfClassAndCategory(typeof(RebarCoupler), BuiltInCategory.OST_Coupler, rvtDoc);
            return eleList;
        }

        public static ICollection<Element> getAllLinearSpacers(Document rvtDoc)
        {
            // A generic annotation symbol is kept only when its family type (symbol.Symbol, not
            // the instance) carries the linear spacer identifier.
            var eleList = Filtering.getElementsOfClassAndCategory(typeof(AnnotationSymbol), BuiltInCategory.OST_GenericAnnotation, rvtDoc);
            ICollection<Element> retList = new List<Element>();
            foreach(Element elem in eleList)
            {
                AnnotationSymbol symbol = elem as AnnotationSymbol;
                string sofIdentifier = "";
                Parameters.readParameter(symbol.Symbol, "BrareRio_Identifier", out sofIdentifier);
                if(sofIdentifier == "Annotation_Spacer_Linear")
                {
                    retList.Add(elem);
                }
            }

            return retList;
        }

        public static ICollection<Element> getAllDetailElements(Document rvtDoc)
        {
            var eleList = Filtering.getElementsOfClassAndCategory(typeof(FamilyInstance), BuiltInCategory.OST_DetailComponents, rvtDoc);
            ICollection<Element> retList = new List<Element>();
            foreach(Element elem in eleList)
            {
                FamilyInstance fam = elem as FamilyInstance;
                string sofIdentifier = "";
                Parameters.readParameter(fam.Symbol, "BrareRio_Identifier", out sofIdentifier);
                retList.Add(elem);
            }

            return retList;
        }

        public static IEnumerable<Autodesk.Revit.DB.Element> getAllReinforcements(Document rvtDoc)
        {
            ICollection<Element> eleColl1 = getAllRebars(rvtDoc);
            ICollection<Element> eleColl2 = getAllWWMs(rvtDoc);
            ICollection<Element> eleColl3 = getAllRebarInSystemsReinforcements(rvtDoc);
            ICollection<Element> eleColl4 = getAllRebarContainers(rvtDoc);
            // Output order is rebars, all fabric sheets, RebarInSystem bars, containers. Concat is
            // deferred, but the four lists are already collected at this point.
            var eleListRet = eleColl1.Concat(eleColl2).Concat(eleColl3).Concat(eleColl4);

            return eleListRet;
        }

        public static IEnumerable<Autodesk.Revit.DB.Element> getAllReinforcements2(Document rvtDoc)
        {
            ICollection<Element> eleColl1 = getAllRebars(rvtDoc);
            ICollection<Element> eleColl2 = getAllWWMs2(rvtDoc);
            ICollection<Element> eleColl3 = getAllFabricAreas(rvtDoc);
            ICollection<Element> eleColl4 = getAllPathReinforcements(rvtDoc);
            ICollection<Element> eleColl5 = getAllAreaReinforcements(rvtDoc);
            ICollection<Element> eleColl6 = getAllRebarContainers(rvtDoc);
            // Reports system-level objects: standalone sheets plus fabric areas replace area-owned
            // sheets, and path and area reinforcement replace their RebarInSystem bars. The output
            // order (rebars, sheets, path, area, fabric areas, containers) differs from the order
            // in which the lists are fetched.
            var eleListRet = eleColl1.Concat(eleColl2).Concat(eleColl4).Concat(eleColl5).Concat(eleColl3).Concat(eleColl6);

            return eleListRet;
        }

        /// <summary>
        /// Cost grows with all reinforcement in the document, because every element from
        /// getAllReinforcements2 has its host resolved before it is compared with host.Id.
        /// </summary>
        public static IList<ElementId> getAllReinforcementInHost(Element host)
        {
            var eleRei = getAllReinforcements2(host.Document);
            IList<ElementId> applicableRei = new List<ElementId>();
            foreach (var rei in eleRei)
            {
                ElementId hostId = RCD_Utils_Base.getRebarHostId(rei);
                if (hostId == host.Id)
                {
                    applicableRei.Add(rei.Id);
                }
            }

            return applicableRei;
        }

        /// <summary>
        /// Rounds d to a multiple of r: divide, round by the chosen method, multiply back. For
        /// Nearest, d is first nudged 1e-10 away from zero. With d = 2.5 and r = 1, the nudged
        /// 2.5000000001 rounds to 3, where Math.Round's default half-to-even rule would give 2.
        /// With d = 7.3 and r = 0.5: 14.6000000002 rounds to 15, which gives 7.5.
        /// </summary>
        public static double round(double d, double r, RoundingMethod roundmeth = RoundingMethod.Nearest)
        {
            double result = d + 0.0000000001 * Math.Sign(d);
            if (roundmeth == RoundingMethod.Up)
                result = d - 0.0000000001;
            else if (roundmeth == RoundingMethod.Down)
                result = d + 0.0000000001;

            // Checked before the division, so r = 0 returns the untouched input and never divides
            // by zero.
            if (r == 0)
                return d;

            result /= r;

            switch (roundmeth)
            {
                case RoundingMethod.Nearest:
                    result = Math.Round(result);
                    break;
                case RoundingMethod.Up:
                    result = Math.Ceiling(result);
                    break;
                case RoundingMethod.Down:
                    result = Math.Floor(result);
                    break;
                default:
                    break;
            }

            result *= r;

            return result;
        }

        /// <summary>
        /// Accepts detail, elevation, engineering plan, section, ceiling plan and floor plan views,
        /// and accepts 3D views only when b3DValid is true. Any other type, such as a drafting view
        /// or schedule, fails. A 3D view with b3DValid false fails at the first flag.
        /// </summary>
        public static bool isViewValid(View view, bool b3DValid)
        {
            bool bView3DValid = view.ViewType != ViewType.ThreeD || b3DValid;
                return bView3DValid &&
                    (view.ViewType == ViewType.Detail ||
                    view.ViewType == ViewType.Elevation ||
                    view.ViewType == ViewType.EngineeringPlan ||
                    view.ViewType == ViewType.Section ||
                    view.ViewType == ViewType.CeilingPlan ||
                    view.ViewType == ViewType.FloorPlan ||
                    view.ViewType == ViewType.ThreeD);
        }

        /// <summary>
        /// Only the rebar category's hidden flag is tested, so view templates count too, because
        /// OfClass(View) also returns templates.
        /// </summary>
        public static List<View> getAllViewsWithRebars(Document rvtDoc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ICollection<Element> eleList = collector.OfClass(typeof(View)).ToElements();
            List<View> viewList = new List<View>();
            Settings settings = rvtDoc.Settings;
            Categories categories = settings.Categories;
            Category rebarCat = categories.get_Item(BuiltInCategory.OST_Rebar);
            foreach (View view in eleList)
            {
                if (!view.GetCategoryHidden(rebarCat.Id))
                {                    
                    viewList.Add(view);
                }
            }

            return viewList;
        }

        /// <summary>
        /// Returns the 3D view named BrareRio_RCD_Internal and creates it when it is missing. On
        /// every call it resets the view so rebar shows in fine wireframe, without a section box,
        /// in the active view's phase.
        /// </summary>
        public static View3D Get3DView4RCD(Document rvtDoc)
        {
            // find if a view already exists and return this
            string personalName = "BrareRio_RCD_Internal";
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector.OfClass(typeof(View3D));
            View3D view3D = null;
            foreach (View3D view in collector)
            {
                if (view != null)
                {
                    if (!view.IsTemplate && view.Name == personalName)
                    {
                        view3D = view as View3D;
                        break;
                    }
                }
            }

            // need to create a revit 3D view with all necessary adjustments
            FilteredElementCollector zcollector = new FilteredElementCollector(rvtDoc);
            zcollector.OfClass(typeof(ViewFamilyType));
            ElementId iD = ElementId.InvalidElementId;
            // The loop does not break, so the last three-dimensional ViewFamilyType in collector
            // order wins. The search also runs when an existing view was found, even though iD is
            // only used for creation.
            foreach (ViewFamilyType a in zcollector)
            {
                if (a.ViewFamily == ViewFamily.ThreeDimensional)
                {
                    iD = a.Id;
                }
            }
        
            if (view3D == null)
            {
                view3D = View3D.CreateIsometric(rvtDoc, iD);
                view3D.Name = personalName;
            }

            // Detaching any view template lets the settings below belong to the view itself rather
            // than to a template.
            view3D.ViewTemplateId = ElementId.InvalidElementId;

            Category cat = rvtDoc.Settings.Categories.get_Item(BuiltInCategory.OST_Rebar);
            view3D.SetCategoryHidden(cat.Id, false);
            view3D.DisplayStyle = DisplayStyle.Wireframe;
            view3D.IsSectionBoxActive = false;
            view3D.DisplayStyle = DisplayStyle.Wireframe;

            view3D.DetailLevel = ViewDetailLevel.Fine;
            int referencingView = -1;
            // referencingView starts at -1, so only a positive value read back triggers the reset
            // to 0 and an extra regeneration.
            Parameters.readParameter(view3D, BuiltInParameter.SECTION_BOX_ABOVE_HIDDEN, out referencingView);
            if (referencingView > 0)
            {
                Parameters.setParameter(view3D, BuiltInParameter.SECTION_BOX_ABOVE_HIDDEN, 0);
                rvtDoc.Regenerate();
            }
            ElementId tempParamValue;
            // Copies the active view's phase so this view shows the same phase the user is working
            // in. The final Regenerate applies all changes before the view is returned.
            Parameters.readParameter(rvtDoc.ActiveView, BuiltInParameter.VIEW_PHASE, out tempParamValue);
            Parameters.setParameter(view3D, BuiltInParameter.VIEW_PHASE, tempParamValue);
            rvtDoc.Regenerate();

            return view3D;
        }

        /// <summary>
        /// Midpoint of a UV box placed at z = 0; for example, Min (0, 2) and Max (4, 6) give (2, 4,
        /// 0).
        /// </summary>
        private static XYZ getCenterOfBox(BoundingBoxUV box2D)
        {
            Double x = (box2D.Max.U + box2D.Min.U) / 2;
            Double y = (box2D.Max.V + box2D.Min.V) / 2;
            return new XYZ(x, y, 0);
        }

        /// <summary>
        /// When the project browser is active, the previous view remembered by Application.Instance
        /// is activated and passed back through ref, so the caller continues with a real view. Then
        /// the view type is validated, and text is shown in an error box on failure.
        /// </summary>
        public static Result checkView(ref View view, string text, bool b3DValid = true)
        {
            if(view.ViewType == ViewType.ProjectBrowser)
            {
                View prevView = Application.Instance.getPreviousView();
                // Without a previous view, view stays the project browser, which isViewValid
                // rejects, so the call ends with the message and Failed.
                if(prevView != null)
                {
                    Application.Instance.RevitUIDocument.ActiveView = prevView;
                    view = prevView;
                }
            }
            if (!RCD_Utils_Base.isViewValid(view, b3DValid))
            {
                System.Windows.Forms.MessageBox.Show(text, "BrareRio", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                 return Result.Failed;                
            }
            return Result.Succeeded;
        }


        /// <summary>
        /// set parameter on generic element or on element in rebarcontainer!
        /// </summary>
        public static bool setParameterGeneral(Element elem, SharedParameter.Parameter sharedParam, object newValue)
        {
            // Containers go through the override path with bReadonly false, which leaves the value
            // editable; other elements are written by Parameters.setParameter.
            if (elem is RebarContainer)
            {
                return setContainerParameter(elem as RebarContainer, sharedParam, newValue, false);               
            }
            return Parameters.setParameter(elem, sharedParam, newValue);
        }

        public static bool setContainerParameter(RebarContainer cont, string paramName, object value, bool bReadonly = true)
        {
            var param = cont.LookupParameter(paramName);
            if (param == null)
                return false;

            return setContainerParameter(cont, param, value,bReadonly);
        }
        /// <summary>
        /// The shared definition is resolved against the container's document. If the container
        /// lacks that parameter, the final overload returns false.
        /// </summary>
        public static bool setContainerParameter(RebarContainer cont, SharedParameter.Parameter sharedParam, object value, bool bReadonly = true)
        {
            SharedParameter sharedParameter = new SharedParameter(cont.Document, sharedParam);
            Parameter param = sharedParameter.getElementParameter(cont);
            return setContainerParameter(cont, param, value, bReadonly);
        }
        public static bool setContainerParameter(RebarContainer cont, BuiltInParameter paramId, object value, bool bReadonly = true)
        {
            ElementId id = new ElementId(paramId);
            Parameter param = cont.get_Parameter(paramId);           
            return setContainerParameter(cont, param, value, bReadonly);
        }
   
        /// <summary>
        /// Writes value through the container's parameter manager, then makes sure the parameter is
        /// overridden and marked readonly or modifiable as bReadonly asks. The result only reports
        /// whether a new value was written: an equal value returns false even when the override or
        /// its readonly state still changed.
        /// </summary>
        public static bool setContainerParameter(RebarContainer cont, Parameter param, object value, bool bReadonly = true)
        {
            if (param == null)
                return false;

            bool bRet = false;
            RebarContainerParameterManager mgr = cont.GetParametersManager();
            // value must be boxed as the parameter's own storage type, because the comparisons and
            // AddOverride calls unbox it directly; for example, an int passed for a Double
            // parameter throws InvalidCastException.
            object actVal = Parameters.getParameterValue(param);
            if (param.StorageType == StorageType.String)
            {
                // Strings are compared through ToString, so value must not be null; a null current
                // value always forces a write.
                if (actVal == null || actVal.ToString() != value.ToString())
                {
                    Parameters.setParameterValueOnContainer(mgr, param.StorageType, param.Id, value);
                    bRet = true;
                }
            }
            else if (param.StorageType == StorageType.Double)
            {
                if (actVal == null || !BrareRio.Utils.Math.isAlmostEqualTo((double)actVal, (double)value))
                {
                    Parameters.setParameterValueOnContainer(mgr, param.StorageType, param.Id, value);
                    bRet = true;
                }
            }
            else if (param.StorageType == StorageType.Integer)
            {
                if (actVal == null || (int)actVal != (int)value)
                {
                    Parameters.setParameterValueOnContainer(mgr, param.StorageType, param.Id, value);
                    bRet = true;
                }
            }
            else if (param.StorageType == StorageType.ElementId)
            {
                // ElementIds are compared by IntegerValue, so separate ElementId objects for the
                // same element count as equal.
                if (actVal == null || ((ElementId)actVal).IntegerValue != ((ElementId)value).IntegerValue)
                {
                    Parameters.setParameterValueOnContainer(mgr, param.StorageType, param.Id, value);
                    bRet = true;
                }
            }
            else
            {
                if (actVal == null || actVal != value)
                {
                    Parameters.setParameterValueOnContainer(mgr, param.StorageType, param.Id, value);
                    bRet = true;
                }
            }

            // An override is created only when none exists, seeded with value; storage types
            // outside the four listed get no override here.
            if (!mgr.IsParameterOverridden(param.Id))
            {
                if (param.StorageType == StorageType.String)
                {
                    mgr.AddOverride(param.Id, value.ToString());
                }
                else if (param.StorageType == StorageType.Double)
                {
                    mgr.AddOverride(param.Id, (double)value);
                }
                else if (param.StorageType == StorageType.Integer)
                {
                    mgr.AddOverride(param.Id, (int)value);
                }
                else if (param.StorageType == StorageType.ElementId)
                {
                    mgr.AddOverride(param.Id, (ElementId)value);
                }
            }

            // Rechecked rather than assumed, because an unhandled storage type leaves no override,
            // and then the readonly state is left alone. Flags are changed only when they differ
            // from the requested state.
            if (mgr.IsParameterOverridden(param.Id))
            {
                if (bReadonly)
                {
                    if (mgr.IsOverriddenParameterModifiable(param.Id))
                    {
                        mgr.SetOverriddenParameterReadonly(param.Id);
                    }
                }
                else
                {
                    if (!mgr.IsOverriddenParameterModifiable(param.Id))
                    {
                        mgr.SetOverriddenParameterModifiable(param.Id);
                    }
                }
            }

            return bRet;
        }
    }
}
