/*
 * Drives an external command that builds a component along a modeled axis. select obtains the axis
 * element, either preselected or picked by the user, and run generates geometry through a
 * ComponentTaskManager, then stores the component definition in the new element's dictionary under
 * s_ComponentDataKey; finalize then cleans the working directory. Subclasses must fill m_axisData,
 * m_componentData, m_op and the related-axis fields before run, which fails when either of the
 * first two is null. getAdaptiveFamilyData resolves the profile symbol, shows the input window and
 * journals the confirmed input so that an AQS replay reads it back instead of prompting. Static
 * helpers read stored definitions from elements and collect axes from DirectShapes tagged with the
 * structural application id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.ExternalCommandBase;
using static BrareRio.Revit.Common;
using BDB = brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Manual mode means the command opens its own transactions, as getDefaultFamilies does with
    /// InfraImportTransaction.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [HelpResource("https://docs.bridge-vendor.example/documentation/2020/en/bridge_modeler/cmdref/create/component.html", "en", true, HelpResourceAttribute.HelpResourceType.Commandref)]
    [HelpResource("https://docs.bridge-vendor.example/documentation/2020/de/bridge_modeler/cmdref/create/component.html", "de", false, HelpResourceAttribute.HelpResourceType.Commandref)]
    public abstract class AxisComponentCreator :  AxisFactory
    {
        /// <summary>
        /// The combined flags passed to selectModelAxis, so the pick accepts an axis of any of
        /// these five kinds.
        /// </summary>
        private AxisCategory Categories => Infra.AxisCategory.Main | Infra.AxisCategory.Dependent | Infra.AxisCategory.Rail | Infra.AxisCategory.Constrained | Infra.AxisCategory.BetweenPlacements;
        /// <summary>
        /// run writes the serialized definition under this key, and deserialize and
        /// HasComponentData read it back; changing it leaves components created earlier without
        /// readable data.
        /// </summary>
        internal const string s_ComponentDataKey = "BRARERIO_SIX_AXIS_COMPONENT_DATA";

        /// <summary>
        /// Filled on the first read of AllFamilies with every Family collected from the document,
        /// not only adaptive ones, and then reused for the life of the instance.
        /// </summary>
        private List<Family> m_allAdaptive;
        /// <summary>
        /// Default journal key for replay data; subclasses can supply another through
        /// getReplayStorageKey.
        /// </summary>
        private const string s_ComponentCreatorData = "BRARERIO_SIX_COMPONENT_CREATOR_DATA";

        protected BDB.Axis m_axisData;
        protected ComponentDefinition m_componentData;
        protected DependentAxisDefinition m_dependentAxis;
        protected string m_loadableProfile;
        protected Element m_component; 
        protected ParametricModelGenerationOptions m_op;
        /// <summary>
        /// Static, so every instance shares one converter; m_sysConverterDocument records the
        /// document it was built for.
        /// </summary>
        private static SystemConverter m_sysConverter;
        private static Document m_sysConverterDocument;
        protected List<ReferencedAxis> m_relatedAxisIds;
        protected Dictionary<string, FieldFunction> m_parameterFields;
        protected double? m_extension;
        protected bool m_isDependentAxis = false;


        protected  SystemConverter SystemConverter 
        {
            get 
            {
                // The converter is static and shared by every instance; it is built again whenever
                // this property is read for a different document.
                if (m_sysConverter == null || m_sysConverterDocument == null || m_sysConverterDocument.IsValidObject == false || m_sysConverterDocument.Equals(m_revitDocument) == false)
                {
                    // Family documents use the work coordinate system, while project documents use
                    // the system read from the imported model.
                    CoordinateSystemType sys = m_revitDocument.IsFamilyDocument ? CoordinateSystemType.CST_WORK : Analysis.Import.CabdModel.getCoordinateSystem(m_revitDocument);
                    m_sysConverter = SystemConverter.create(m_revitDocument, XYZ.BasisZ, sys);
                    m_sysConverterDocument = m_revitDocument;
                }

                return m_sysConverter;
            }
        }

        /// <summary>
        /// A preselected element makes select skip the interactive pick.
        /// </summary>
        public void SetPreselectedElement(Element e)
        {
            m_element = e;
        }

        /// <summary>
        /// Steps run in this order: validate the inputs, generate the geometry, then attach the
        /// definition to the first created element. When generation succeeds but creates nothing,
        /// m_component stays null and the result is still Succeeded, with no data stored.
        /// </summary>
        protected override Result run(ref string message)
        {
            if (m_axisData == null || m_componentData == null)
            {
                return Result.Failed;
            }

            if(createGeometryElement(m_op) == false)
            {
                return Result.Failed;
            }

            if (m_component != null)
            {
                // The serializable form is stored so that deserialize can rebuild the
                // ComponentDefinition from the element later.
                var serial = serialize(m_componentData);

                InfraElementDictionaryAccess dataAccess = new InfraElementDictionaryAccess(m_component);
                dataAccess.serializeToDictionary(s_ComponentDataKey, serial);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Appends an underscore and a zero-padded six-digit random number, for example "Deck"
        /// becomes "Deck_004217". The result is not checked against existing names; makeNewName
        /// uses it only as a last resort.
        /// </summary>
        static protected string makeUnique(string tName)
        {
            Random rnd;
            rnd = new Random();
            string final_name = tName + "_" + rnd.Next(0, 1000000).ToString("D6");
            return final_name;
        }

        protected override Result select(ref string message)
        {
            // An element given through SetPreselectedElement wins; otherwise the user picks one,
            // and a null result (nothing picked) fails the command.
            m_element = m_element ?? getTargetElement();
            if (m_element == null)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        protected override void finalize()
        {
            InfraExtension.cleanWorkingDirectory(m_revitDocument);
        }

        /// <summary>
        /// Component and Create flags combined; subclasses override this to report a different kind
        /// of change.
        /// </summary>
        protected virtual ChangeType getChangeType()
        {
            return ChangeType.Component | ChangeType.Create;
        }

        internal const bool c_CombineElements = true; 

        /// <summary>
        /// The task manager receives the related axes, parameter fields and extension prepared
        /// beforehand. If initialize fails, nothing is generated. Success depends only on
        /// processModelGeneration, so it can be true with no component created. m_component is
        /// looked up inside the using block, before the manager is disposed.
        /// </summary>
        protected virtual bool createGeometryElement(ParametricModelGenerationOptions op)
        {
            Result ret;
            string outMessage;
            using (var taskManager = new ComponentTaskManager(m_app, m_revitDocument, m_componentData, op) { RelatedAxes = m_relatedAxisIds, ParameterFields = m_parameterFields, Extension = m_extension })
            {
                if(taskManager.initialize() == false)
                {
                    return false;
                }

                ret = taskManager.processModelGeneration(out outMessage);

                if (taskManager.CreatedComponents != null && taskManager.CreatedComponents.Any())
                {
                    // Only the first created id is kept, even when several components were
                    // generated.
                    m_component = m_revitDocument.getElement(taskManager.CreatedComponents.First());
                }
            }

            return ret == Result.Succeeded;
        }

        private List<Family> AllFamilies 
        { 
            get 
            {
                // Collected once; families loaded later in the same command are not seen here
                // unless added to the list explicitly.
                if(m_allAdaptive == null)
                {
                    m_allAdaptive = m_revitDocument.collectElements<Family>().ToList();
                }
                return m_allAdaptive;
            } 
        }

        private HashSet<string> m_allAdaptiveNames;
        private HashSet<string> AllFamilyNames
        {
            get
            {
                if(m_allAdaptiveNames == null)
                {
                    // DefineComponentName adds each name it hands out to this set, so two names
                    // from one instance differ even before their families exist.
                    m_allAdaptiveNames = new HashSet<string>(AllFamilies.Select(f => f.Name));
                }
                return m_allAdaptiveNames;
            }
        }

        /// <summary>
        /// True only when the name matches no family in the cached list and was not handed out
        /// earlier by DefineComponentName.
        /// </summary>
        protected bool isUnique(string tName)
        {
            return AllFamilyNames.Contains(tName) == false;
        }

        public static ComponentSerializableDefinition serialize(ComponentDefinition data)
        {
            var ser = data.asSerializable();
            return ser;
        }

        /// <summary>
        /// Returns null when the element has nothing stored under s_ComponentDataKey.
        /// </summary>
        public static ComponentDefinition deserialize(Element element)
        {
            InfraElementDictionaryAccess dataAccess = new InfraElementDictionaryAccess(element);
            dataAccess.deserializeFromDictionary(s_ComponentDataKey, out ComponentSerializableDefinition s);
            if (s == null)
            {
                return null;
            }
            return s.toComponentDefinition();
        }

        /// <summary>
        /// Performs the same read as deserialize but only reports whether data exists, without
        /// converting it.
        /// </summary>
        protected static bool HasComponentData(Element element)
        {
            InfraElementDictionaryAccess dataAccess = new InfraElementDictionaryAccess(element);
            dataAccess.deserializeFromDictionary(s_ComponentDataKey, out ComponentSerializableDefinition s);
            return s != null;
        }

        protected virtual Element getTargetElement()
        {
            Element ele = AxisModeler.selectModelAxis(m_UIDocument, Categories);
            if (ele == null)
            {
                return null;
            }
            return ele;
        }
    

        protected virtual string getReplayStorageKey()
        {
            return s_ComponentCreatorData;
        }

        /// <summary>
        /// Returns (null, null) when the journal has no data, no families were supplied, or no
        /// entry exists under the storage key. Otherwise it rebuilds the definition and resolves
        /// its symbol among the given families.
        /// </summary>
        protected virtual (ComponentDefinition, FamilySymbol) getReplayComponentCreatrorData(List<Family> families)
        {
            if (RevitJournalData.Any() == false || families == null || families.Any() == false)
            {
                return (null, null);
            }

            var serialized = AqsUtils.getReplayData<ComponentSerializableDefinition>(this, getReplayStorageKey());
            if(serialized == null)
            {
                return (null, null);
            }

            var data = serialized.toComponentDefinition();
            var fs = data.setFamilySymbol(families);

            return (data, fs);
        }

        /// <summary>
        /// Stores the definition under the same key that getReplayComponentCreatrorData reads, so a
        /// replay reproduces the user's input.
        /// </summary>
        protected virtual void setReplayComponentCreatrorData(ComponentDefinition def)
        {
            AqsUtils.writeReplayDataToJournal(this, getReplayStorageKey(), def.asSerializable());
        }

        /// <summary>
        /// In AQS mode the journaled input is returned without a dialog. Otherwise, when def's
        /// symbol is not among the families, the method tries to recover the profile from the
        /// selected instance's component family: it opens that family, finds the nested profile by
        /// ProfileName, opens it and loads it into the project. It then picks the symbol by
        /// SymbolName, or the first symbol. On success def is rewritten and the family is added, so
        /// the dialog lists it.
        /// </summary>
        protected virtual (ComponentDefinition, FamilySymbol) getAdaptiveFamilyData(List<Family> families, ComponentDefinition def = null)
        {
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData(families);
            }
            
            if(def != null)
            {
                var fs = def.setFamilySymbol(families);
                if(fs == null)
                {
                    Document fDoc = null;
                    Document profile = null;

                    FamilySymbol findProfileSymbol()
                    {
                        FamilyDocumentManager man = new FamilyDocumentManager();
                        // fDoc and profile are captured by the local function so that the finally
                        // block can close whatever was opened, even after an early return.
                        fDoc = man.editFamily(m_revitDocument, (m_element as FamilyInstance).Symbol.Family);
                        // loadDefault false lists only the adaptive families already inside the
                        // component family, without loading default profiles into it.
                        var componentFamilies = getAdaptiveFamilies(fDoc, false);
                        var profileFamily = componentFamilies.FirstOrDefault(f => f.Name == def.ProfileName);
                        if (profileFamily == null)
                        {
                            return null;
                        }

                        profile = man.editFamily(fDoc, profileFamily);
                        if (profile == null)
                        {
                            return null;
                        }

                        var loaded = man.loadFamily(m_revitDocument, profile);
                        if (loaded == null)
                        {
                            return null;
                        }

                        var candidates = InfraExtension.getFamilySymbols(loaded, false);
                        if (candidates.Any() == false)
                        {
                            return null;
                        }

                        var symbol = candidates.FirstOrDefault(s => s.Name == def.SymbolName);
                        if (symbol == null)
                        {
                            // The first symbol stands in when the named one is missing, and a
                            // warning records the mismatch.
                            symbol = candidates.First();
                            Application.Instance.logWarning("Cannot find family Symbol (" + def.ProfileName + " - " + def.SymbolName + " ) in component family.");
                        }
                        return symbol;
                    }

                    // Failures are logged and not rethrown; fs then keeps the null from
                    // setFamilySymbol and the dialog opens without the profile.
                    try
                    {
                        fs = findProfileSymbol();
                        if (fs != null)
                        {
                            // Rewriting def makes the dialog and any later setFamilySymbol call
                            // resolve to the symbol that was just loaded.
                            def.ProfileName = fs.FamilyName;
                            def.SymbolName = fs.Name;
                            def.SymbolId = fs.Id.IntegerValue;
                            families.Add(fs.Family);
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Instance.logError("Cannot find profile (" + def.ProfileName + ") in component family." + ex.Message);
                    }
                    finally
                    {
                        // Both documents close without saving; the nested profile closes before
                        // the family document it was opened from.
                        profile?.Close(false);
                        fDoc?.Close(false);
                    }
                }
            }

            var symbols = InfraExtension.getFamilySymbols(families);
            var win = CreateInputWindow(def, symbols);

            WindowHandle.setRevitAsOwner(win);

            bool? inputOk = null;
            // The dialog is shown again while it has returned no result or the window reports it
            // is still open.
            while(inputOk == null || win.IsClosed == false)
            {
                inputOk = win.ShowDialog();
            }
 
            // Both a cancelled (false) and an undecided (null) dialog end the method with (null,
            // null), and nothing is journaled.
            if(inputOk == null ||  inputOk == false)
            {
                return (null, null);
            }

            var comPrev = win.GetData();
            ComponentDefinition defData = comPrev.RawData();
            
            setReplayComponentCreatrorData(defData);

            // Dependent axes are always kept; other axes stay only if a PV_IX_AXIS parameter of
            // the segment refers to their id. For example, with A (dependent), B and C related and
            // only C referenced, A and C remain.
            if (m_relatedAxisIds.Any())
            {
                var related = defData.Segment.Parameters.Where(p => p.type == BDB.ParameterVariation.PV_IX_AXIS).Select(p => p.axis_id).ToList();
                m_relatedAxisIds = m_relatedAxisIds.Where(ra => ra.IsDependentAxis || related.Contains(ra.Id)).ToList();
            }
            return (defData, comPrev.SelectedFamily);
        }

        /// <summary>
        /// Subclasses override this to show a different window; the default receives the axis, the
        /// symbols, the dependent flag and the related axes.
        /// </summary>
        protected virtual ComponentWindowBase CreateInputWindow(ComponentDefinition source, List<FamilySymbol> symbols)
        {
            var win = new IxComponentWindow(m_UIDocument, m_axisData, symbols, m_isDependentAxis, source, m_relatedAxisIds);
            return win;
        }

        protected List<ReferencedAxis> searchRelatedAxis()
        {
            return CollectRelatedAxis(m_axisData, m_revitDocument);
        }

        /// <summary>
        /// Dependent axes, or any missing segment parameters or options, yield an empty field map
        /// and no extension. Otherwise the parameters are evaluated against m_axisData.
        /// </summary>
        protected (Dictionary<string, FieldFunction>, double?) defineAxisParameterFields()
        {
            if(m_isDependentAxis || m_componentData == null || m_componentData.Segment == null || m_componentData.Segment.Parameters == null || m_op == null)
            {
                return (new Dictionary<string, FieldFunction>(), null);
            }

            var eval = new ParameterEvaluator(m_axisData);
            return ParameterEvaluator.DefineParameterFields(m_op.ProfileFamilySource, m_componentData.Segment.Parameters, eval);
        }

        /// <summary>
        /// The filter passed to InfraExtension accepts values n with 0 &lt; n &lt;= maxN. With
        /// loadDefault, substructure and railing families are removed by file name without
        /// extension, and the missing default profiles are loaded. If loading invalidated any held
        /// Family object, the list is collected again from the document; otherwise the loaded
        /// profiles are appended.
        /// </summary>
        public static List<Family> getAdaptiveFamilies(Document rvtDoc, bool loadDefault = true)
        {
            var families = InfraExtension.getAdaptiveFamilies(rvtDoc, 1, (n, maxN) => n > 0 && n <= maxN);
            if (loadDefault == false)
            {
                return families;
            }

            var nonrelevant = InfraExtension.getSubstructureFamilyName().Concat(InfraExtension.getRailingFamilyNames()).Select(fm => Path.GetFileNameWithoutExtension(fm)).ToList();
            families = families.Where(fm => nonrelevant.Contains(fm.Name) == false).ToList();

            var profiles = getDefaultFamilies(rvtDoc, families);
            if(families.Any(fm => fm.IsValidObject == false))
            {
                families = InfraExtension.getAdaptiveFamilies(rvtDoc, 1, (n, maxN) => n > 0 && n <= maxN).Where(fm => nonrelevant.Contains(fm.Name) == false).ToList();
            }
            else if (profiles != null)
            {
                families.AddRange(profiles);
            }

            return families;
        }

        /// <summary>
        /// A profile path is loaded only when no existing family has its file name without
        /// extension, so "Profiles/Deck.rfa" is skipped if a family "Deck" exists. The transaction
        /// commits only when at least one family loaded, and rolls back otherwise, returning an
        /// empty list. Null is returned only when there is no list of names at all.
        /// </summary>
        public static List<Family> getDefaultFamilies(Document rvtDoc, List<Family> existing, List<string> defaultFamilies = null)
        {
            var profileFamilies = defaultFamilies ?? InfraExtension.getProfileFamilyName();
            if (profileFamilies == null)
            {
                Application.Instance.logError("Cannot find default profile family.");
                return null;
            }

            var families = new List<Family>();
            using (InfraImportTransaction trans = new InfraImportTransaction(rvtDoc, "LoadProfile"))
            {
                trans.Start();
                foreach (var f in profileFamilies)
                {
                    string famName = Path.GetFileNameWithoutExtension(f);
                    if (existing.Any(fm => fm.Name == famName) == false)
                    {
                        FamilyDocumentManager man = new FamilyDocumentManager();
                        var fm = man.loadIntoDocument(rvtDoc, f);
                        if (fm == null)
                        {
                            Application.Instance.logError("Cannot load profile family in document.");
                            continue;
                        }
                        families.Add(fm);
                    }
                }

                if (families.Any())
                {
                    trans.Commit();
                }
                else
                {
                    trans.RollBack();
                }
            }

            return families;
        }

        /// <summary>
        /// Matches on the structural application id and GeoID, then on the shape name containing
        /// the axis id as a substring; the first such shape wins, and null means none matched.
        /// </summary>
        protected Element getRelatedAxis(DependentAxisDefinition def)
        {
            string name = def.AxisId;
            var shape = AllDirectShapes.FirstOrDefault(ds => ds.ApplicationId == Analysis.StructuralHelper.s_AppID && ds.ApplicationDataId == GeoID && ds.Name.Contains(name));
            return shape;
        }

        /// <summary>
        /// In a family document only GenericForm elements qualify, and a FamilyInstance must be an
        /// adaptive component. Even then, the result is true only if a definition is stored on the
        /// element.
        /// </summary>
        public static bool TryGetComponentDefinition(Element elem, out ComponentDefinition def)
        {
            def = null;

            if (elem == null)
            {
                return false;
            }

            if (elem.Document.IsFamilyDocument && (elem is GenericForm) == false)
            {
                return false;
            }

            if (elem is FamilyInstance && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(elem as FamilyInstance) == false)
            {
                return false;
            }

            def = deserialize(elem);
            
            if(def == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the dependent axes of the given axis first, followed by every other axis in the
        /// document except the one with the same uid. A null axis gives null rather than an empty
        /// list.
        /// </summary>
        public static List<ReferencedAxis> CollectRelatedAxis(BDB.Axis axis, Document rvtDoc)
        {
            if (axis == null)
            {
                return null;
            }

            var depAxis = AxisModeler.CollectDependentAxes(axis, rvtDoc);
            var axes = CollectAxes(rvtDoc).Where(ax => ax.Item1.uid != axis.uid);

            return depAxis.Select(def => ReferencedAxis.Create(def)).Concat(axes.Select(ax => ReferencedAxis.Create(ax.Item1))).ToList();
        }

        /// <summary>
        /// Keeps DirectShapes tagged as dependent axes whose data belongs to axis.uid. Grouping by
        /// id keeps the first shape per dependent axis, so duplicates are dropped.
        /// </summary>
        public static List<Tuple<ReferencedAxis, Element>> CollectDependentAxesElements(BDB.Axis axis, Document rvtDoc)
        {
            List<Tuple<ReferencedAxis, Element>> ret = new List<Tuple<ReferencedAxis, Element>>();
            var allDS = rvtDoc.collectElements<DirectShape>();
            if (allDS.Any() == false)
            {
                return ret;
            }

            ret = allDS.Select(ds =>
                                {
                                    if(ds.ApplicationId != Analysis.StructuralHelper.s_AppID || ds.ApplicationDataId != DependentAxisGeoID)
                                    {
                                        return null;
                                    }
                                    var dAxis = AxisModeler.readDependentAxisData(ds, axis);
                                    if (dAxis == null || dAxis.AxisId != axis.uid)
                                    {
                                        return null;
                                    }
                                    return Tuple.Create(ReferencedAxis.Create(dAxis), (Element)ds);
                                }).Where(it => it != null).GroupBy(it => it.Item1.Id).Select(it => it.First()).ToList();

            return ret;
        }
        /// <summary>
        /// Refreshes the axis from the document's DirectShapes and falls back to the argument when
        /// nothing matches.
        /// </summary>
        protected BDB.Axis checkCurrentAxisData(BDB.Axis axis)
        {
            var allDS = AllDirectShapes;
            if(allDS.Any() == false)
            {
                return axis;
            }

            BDB.Axis data = null;
            // The predicate assigns data as a side effect for each shape it tests. When a shape
            // matches, data holds that shape's axis; when none match, shape is null, and any
            // leftover data from a non-matching shape is ignored by the check that follows.
            var shape  = allDS.FirstOrDefault(ds => 
            {
                if (ds.ApplicationId != Analysis.StructuralHelper.s_AppID || ds.ApplicationDataId != AxisFactory.GeoID )
                {
                    return false;
                }
                data = AxisModeler.readAxisData(ds);
                if(data == null)
                {
                    return false;
                }
                return data.uid == axis.uid;
            });

            if(shape == null || data == null)
            {
                return axis;
            }

            // The stored data lacks the current placement, so the location is taken from the
            // matching shape.
            AxisModeler.setLocation(data, shape);

            return data;
        }

        /// <summary>
        /// Matches on both the parent axis id and the dependent axis id, and returns the argument
        /// unchanged when no shape matches.
        /// </summary>
        protected DependentAxisDefinition checkCurrentAxisData(DependentAxisDefinition axis)
        {
            var allDS = AllDirectShapes;
            if (allDS.Any() == false)
            {
                return axis;
            }

            DependentAxisDefinition data = null;
            var shape = allDS.FirstOrDefault(ds =>
            {
                if (ds.ApplicationId != Analysis.StructuralHelper.s_AppID || ds.ApplicationDataId != AxisFactory.DependentAxisGeoID)
                {
                    return false;
                }
                data = AxisModeler.readDependentAxisData(ds, axis.Axis);
                if (data == null)
                {
                    return false;
                }
                return data.AxisId == axis.AxisId && data.Id == axis.Id;
            });

            if (shape == null || data == null)
            {
                return axis;
            }

            // The caller's parent axis object replaces the one attached to the data that was read.
            data.Axis = axis.Axis;

            return data;
        }

        /// <summary>
        /// The name is built from the resource prefix, then the decoded axis id and "-" when the id
        /// is nonzero, then the start and end placement ids joined by "-". For prefix P, decoded id
        /// D and placements 3 and 7, the name is "PD-3-7". A taken name goes through makeNewName,
        /// and the final name is recorded as used.
        /// </summary>
        protected virtual string DefineComponentName(ComponentDefinition data = null)
        {
            data = data ?? m_componentData;

            string pref = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_PREFIX");
            if (m_axisData.id != 0)
            {
                pref += InfraExtension.decodeAxisId(m_axisData.id) + "-";
            }

            string tName = pref + data.Segment.start_placement.id + "-" + data.Segment.end_placement.id;
            if (isUnique(tName) == false)
            {
                tName = makeNewName(tName);
            }
            AllFamilyNames.Add(tName);
            return tName;
        }

        /// <summary>
        /// Tries "name (0)", "name (1)" and so on up to 999999, returning the first free name. If
        /// all are taken, it falls back to the random suffix of makeUnique.
        /// </summary>
        private string makeNewName(string name)
        {
            for(int i = 0; i < 1000000; ++i)
            {
                string tName = string.Format("{0} ({1})", name, i);
                if(isUnique(tName))
                {
                    return tName;
                }
            }
            return makeUnique(name);
        }
    }

}
