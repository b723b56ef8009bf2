/*
 * Implements a Revit external command that places a beams system on girder-system span elements
 * the user picks. select lets the user pick spans and reads each span's stored span data, plus any
 * beams-system data whose family symbol exists in the document; it keeps these as related items,
 * and the first picked element becomes the main element. preprocess then refreshes that element's
 * girder-system data and every related span from the current axis, computes girder references per
 * girder system, and gathers candidate adaptive families for a configuration dialog. The dialog
 * result becomes the component data and generation options from which a GirderSystem is built and
 * preprocessed, so preprocess depends on select having filled the related items first.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static BrareRio.ExternalCommandBase;
using brarerio.model.bridge;
using static BrareRio.Application;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.Dialogs;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using static BrareRio.CollectionExtensions;
using BrareRio.Analysis.Import.Dialogs;


namespace BrareRio.Revit.Infra {

    // Represents an external command this is called when the user clicks the button
    [HelpResource( "https://www.vendor-docs.example/documentation/2020/en/bridge_modeler/cmdref/create/beams.html", "en", true)]
    [HelpResource( "https://www.vendor-docs.example/documentation/2020/de/bridge_modeler/cmdref/create/beams.html", "de", false)]
    [Transaction( TransactionMode.Manual )]
    public class CrerateBeamsSystem : BrareRio.Revit.Infra.EditGirderSystem {
        /// <summary>
        /// Cache of every family in the document, filled on the first getFamilies call and reused
        /// afterwards; families loaded later in the same command instance are not picked up.
        /// </summary>
        protected List<Autodesk.Revit.DB.Family> m_allFamilies;

       /// <summary>
       /// Selection filter for beams within a span: an element passes only if it is an adaptive
       /// component instance with exactly two placement point references and readable beam-in-span
       /// data, while every reference passes.
       /// </summary>
       public class BeamInSpanSelectionFilter : ISelectionFilter {
           private HashSet<string> m_ids;

           public BeamInSpanSelectionFilter() {
               m_ids = new HashSet<string>();
               m_ids.Add("GirderSystem_SiX");
           }

          public bool AllowElement(Element elem)
            {
                if( elem == null) {
                    return false;
                }

                FamilyInstance elmAsFamilyInstance = elem as FamilyInstance;

                // Elements that are not family instances, or are not adaptive instances, fall
                // through to false.
                if(elmAsFamilyInstance != null && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(elmAsFamilyInstance)) {

                    IList<ElementId> ids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(elmAsFamilyInstance);
                    // A beam in a span is placed by two points, so any other count is rejected
                    // before the stored data is read.
                    if( ids.Count != 2 ) return false;

                    BeamInSpanDefinition def = GirderSystem.ReadBeamInSpanData(elmAsFamilyInstance);
                    // Instances without stored beam-in-span data are rejected.
                    if(def == null) return false;

                    return true;
                }

                return false;
            }
          
          public bool AllowReference(Reference r, XYZ p)
          {
              return true;
          }
        }

       /// <summary>
       /// Typed view of the component data: it is null until preprocess assigns m_componentData,
       /// and the cast throws if that data is not a BeamsSystemDefinition.
       /// </summary>
       protected BeamsSystemDefinition BeamsDefinition {
        get {
            return m_componentData == null ? null : (BeamsSystemDefinition)m_componentData;
        }
       }
       protected override Result select(ref string message)
       {
           // A null result (the pick threw) or an empty pick both end the command as Failed.
           List<Element> selectedElements = SelectSpanItems(m_UIDocument, getSelectionId());
           if (selectedElements == null || !selectedElements.Any())
           {
               return Result.Failed;
           }

           // The first picked element is the main element whose girder-system data preprocess
           // reads and whose axis every other span must share.
           m_element = selectedElements.First();

           // Families come from the cache so that each span's beam family symbol is resolved
           // against the same list.
           List<Autodesk.Revit.DB.Family> allFamilies = getFamilies(m_revitDocument);

           // Elements without span data map to null and are filtered out. Beams-system data is
           // attached only when its family symbol is found; otherwise a warning is logged and the
           // span is still kept, but without beams data.
           m_relatedElements = selectedElements
               .Select(e => {
                   SpanDefinition spanData = GirderSystem.ReadSpanData(e);
                   if (spanData == null) {
                       return null;
                   }

                   // The as cast leaves Element null for picked elements that are not DirectShape.
                   RelatedSpanItem item = new RelatedSpanItem
                   {
                       Element = e as DirectShape,
                       Definition = spanData,
                   };

                   BeamsSystemDefinition beamsSystemData = GirderSystem.ReadBeamsSytemData(e);
                   if (beamsSystemData == null) {
                       return item;
                   }

                   FamilySymbol family = beamsSystemData.setFamilySymbol(allFamilies);
                   if (family == null) {
                       BrareRio.Application.Instance.logWarning(InfraResources.Instance.Provider.GetString("SIX_BEAMS_SYSTEM_ERROR_NO_FAMILY"));
                       return item;
                   }

                   item.BeamsSystem = beamsSystemData;
                   item.BeamFamily = family;
                   return item;
               })
               .Where( it => it != null)
               .ToList();

            // Fails when none of the picked elements carried span data.
            if (!m_relatedElements.Any())
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the cached family list, collecting it from the given document on the first call
        /// only; later calls ignore rvtDoc.
        /// </summary>
        protected List<Autodesk.Revit.DB.Family> getFamilies(Document rvtDoc)
        {
            if (m_allFamilies == null)
            {
                m_allFamilies = rvtDoc.collectElements<Autodesk.Revit.DB.Family>();
            }

            return m_allFamilies;
        }

        protected override Result preprocess(ref string message)
       {
           // Requires select to have succeeded, since the related items drive everything below.
           if (m_relatedElements == null)
           {
               return Result.Failed;
           }

           GirderSystemDefinition modelData = GirderSystem.ReadGirderSytemData(m_element);
           if (modelData == null)
           {
               message += InfraResources.Instance.Provider.GetString( "SIX_GIRDER_SYSTEM_ERROR_NO_DATA" );
               return Result.Failed;
           }
           else
           {
               m_axisData = modelData.Segment.Axis;
               // Only a valid axis id triggers the refresh from the current axis, after which
               // locations, spans and segment are re-derived from it; with an invalid id the
               // stored data is used unchanged.
               if( m_axisData.uid != AxisModeler.InvalidId) {
                 m_axisData = checkCurrentAxisData(m_axisData);
                 modelData.Locations.UpdateFromAxis(m_axisData);
                 modelData.Spans?.ForEach(sp => sp.UpdateFromAxis(m_axisData));
                 modelData.Segment.UpdateFromAxis(m_axisData);
               }

               // Every picked span must lie on the main element's axis; for example, spans on two
               // different axes picked together fail with the different-axis message.
               if (m_relatedElements.Any(re => re.Definition.AxisId != m_axisData.uid))
               {
                   message += InfraResources.Instance.Provider.GetString( "SIX_GIRDER_SYSTEM_ERROR_DIFFERENT_AXIS" );
                 return Result.Failed;
               }
               
               m_isDependentAxis = modelData.DependentAxis != null;
               
               // if we already have a dependent axis, we will keep that one
               if( m_isDependentAxis ) {
                   // The stored dependent axis is re-pointed to the refreshed main axis before it
                   // is checked, so it follows the current axis state.
                   modelData.DependentAxis.Axis = m_axisData;
                   modelData.DependentAxis = checkCurrentAxisData(modelData.DependentAxis);
                   m_dependentAxis = modelData.DependentAxis;
               }
           }
           // get all families

           List<Autodesk.Revit.DB.Family> allFamilies = m_revitDocument.collectElements<Autodesk.Revit.DB.Family>();

           /// collect section families for all old span items
           Dictionary<string, GirderSystemReferences> existingFamilyReferences = new Dictionary<string, GirderSystemReferences>();
           // Spans are grouped by girder system id so that references are computed once per system
           // from the data on the group's first element; for example, four spans from two girder
           // systems yield two entries, keyed by each system's Id.
           foreach (IGrouping<string, RelatedSpanItem> group in m_relatedElements.GroupBy(it => it.Definition.GirderSystemId))
           {
               // Every span in the group is updated to the current axis, even when its group has
               // no readable girder-system data.
               group.ForEach(re => re.Definition.UpdateFromAxis(m_axisData));

               GirderSystemDefinition rawModelData = GirderSystem.ReadGirderSytemData(group.First().Element);
               // Groups without girder-system data add no references and do not fail the command.
               if( rawModelData != null ) {
                 rawModelData.Segment.UpdateFromAxis(m_axisData);
                 rawModelData.Locations.UpdateFromAxis(m_axisData);
                 rawModelData.Spans?.ForEach(sp => sp.UpdateFromAxis(m_axisData));

                  // A missing cross-section family symbol or a failed reference computation aborts
                  // the command with the matching message.
                  Autodesk.Revit.DB.FamilySymbol familySymbol = rawModelData.setFamilySymbol( allFamilies );
                  if( familySymbol == null ) {
                      message += InfraResources.Instance.Provider.GetString("SIX_BEAMS_SYSTEM_ERROR_NO_FAMILY");
                      return Result.Failed;
                  }

                  GirderSystemReferences currentGirderReferences = computeGirderReferences(rawModelData, familySymbol);

                  if (currentGirderReferences == null)
                  {
                      message += InfraResources.Instance.Provider.GetString( "SIX_BEAMS_SYSTEM_ERROR_GIRDER_REFERENCES" );
                      return Result.Failed;
                  }

                  existingFamilyReferences[rawModelData.Id] = currentGirderReferences;
              }
          }

          // Candidate beam families are collected with the default families loaded; an empty
          // result stops the command.
          List<Autodesk.Revit.DB.Family> families = getBeamsSystemFamilies( m_revitDocument);
          if (!families.Any())
          {
              message = InfraResources.Instance.Provider.GetString( "SIX_COMPONENT_ERROR_NO_FAMILIES");
              return Result.Failed;
          }

          // Related axes are found before the dialog, which receives them; getAdaptiveFamilyData
          // narrows them afterwards.
          m_relatedAxisIds = this.searchRelatedAxis();

          // The angular variables are added to m_axisData before the dialog opens, because the
          // dialog is given that same axis object.
          setUpBeamsSystem();

          BeamsSystemCreatorData data = getAdaptiveFamilyData(families, existingFamilyReferences);
          // A null result comes from a cancelled dialog or from the AQS branch, so it is reported
          // as Cancelled rather than Failed.
          if (data == null || data.SelectedFamily == null)
          {
              return Result.Cancelled;
          }

          // The dialog's raw data becomes the component data that BeamsDefinition reads from here
          // on.
          m_componentData = data.RawData();
          // A dependent axis read from stored data overrides whatever dependent axis the dialog
          // returned.
          if (m_isDependentAxis) { 
              m_componentData.DependentAxis = m_dependentAxis;
          }

          // The profile family and its type name come from the family chosen in the dialog, and
          // the material is looked up by the MaterialId in the component data.
          m_op = new ParametricModelGenerationOptions
          {
              CombineElements = true,
              CrossSectionMode = Analysis.Import.CabdModel.ParametricCrossSectionMode.ReferencePoints,
              Material = m_revitDocument.getElement<Autodesk.Revit.DB.Material>(new ElementId(m_componentData.MaterialId)),
              UpdateElements = false,
              ProfilePath = m_loadableProfile,
              ProfileFamilySource = data.SelectedFamily,
              ProfileTypeName = data.SelectedFamily.Name,
              ComponentDocument = m_revitDocument,
              ComponentSource = m_component,
              Converter = this.SystemConverter,
              Name = m_componentData.Id,
          };

            // The evaluator setup returns a pair: the parameter fields and the extension, which
            // are stored separately.
            var evaluatorData = this.defineAxisParameterFields();
            m_parameterFields = evaluatorData.Item1;
            m_extension = evaluatorData.Item2;

            // The GirderSystem combines the main element's refreshed data with the references
            // chosen in the dialog; BeamsSystem here is the component data assigned above.
            m_girderSystem = new GirderSystem(modelData, data.GirderReferences, m_relatedAxisIds, m_revitDocument)
            {
                Fields = m_parameterFields, 
                BeamsSystem = BeamsDefinition, 
                BeamsFamily = data.SelectedFamily, 
            };

            
           // Subclass hook that runs after the GirderSystem exists and before its data is
           // preprocessed.
           setUpGirderSystem();

           if (!m_girderSystem.PreprocessData())
           {
               return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Empty by default; derived commands override it to adjust m_girderSystem before
        /// PreprocessData runs.
        /// </summary>
        protected virtual void setUpGirderSystem() {
        }

        /// <summary>
        /// Appends one angular variable per AngularVariableId entry to the axis, each with an empty
        /// progression; calling it again on the same axis appends duplicates.
        /// </summary>
        protected void setUpBeamsSystem()  {
            // Without axis data nothing is added.
            if(m_axisData == null) return;

            if(m_axisData.variables == null) {
                m_axisData.variables = new List<Variable>();
            }

            foreach(KeyValuePair<BeamsSystemItemsProvider.AngleAtEnd, string> varId in BeamsSystemItemsProvider.Instance.AngularVariableId) {
                m_axisData.variables.Add(new Variable {
                    name = varId.Value,
                    unit = 3,
                    points = new List<VariableProgression>(),
                });
            }
        }

        /// <summary>
        /// Allows the user to select a span element
        /// </summary>
        /// <param name="uiDoc">handle to the Revit UI</param>
        /// <returns>list of selected Revit elements</returns>
        public static List<Element> SelectSpanItems(UIDocument uiDoc, string spanType= "GirderSystem_SiX") {
            // The filter limits picks to span elements of the given span type, which defaults to
            // the girder-system type.
            EditGirderSystem.SpanSelectionFilter filter = new EditGirderSystem.SpanSelectionFilter( new string[]{spanType} );
            IList<Reference> pickedRefs = null;

            // Any exception thrown while picking returns null, which callers treat as no
            // selection.
            try {
            using (SelectionAssistant sel = new SelectionAssistant(uiDoc)) {
                pickedRefs = sel.PickObjects(ObjectType.Element, filter, InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_SPAN_SELECT"), true);
            }            
            } catch (System.Exception ) {
                return null;
            }
            
            List<Element> selection = new List<Element>();

            // References that resolve to no element are skipped, so the result can be shorter than
            // the pick.
            foreach (Reference selectedReference in pickedRefs) {
                Autodesk.Revit.DB.Element elem = uiDoc.Document.getElement(selectedReference);
                if (elem != null) selection.Add(elem);
            }

            return selection;
        }

       /// <summary>
       /// Same pick-and-resolve pattern as SelectSpanItems, but restricted to beams in a span by
       /// BeamInSpanSelectionFilter and with false as the final pick argument.
       /// </summary>
       public static List<Element> SelectBeamsInSpan(UIDocument uiDoc)
       {
           CrerateBeamsSystem.BeamInSpanSelectionFilter filter = new CrerateBeamsSystem.BeamInSpanSelectionFilter();
           IList<Reference> pickedRefs = null;

           try
           {
               using (SelectionAssistant sel = new SelectionAssistant(uiDoc))
               {
                   pickedRefs = sel.PickObjects(ObjectType.Element, filter, InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_BEAM_SELECT"), false);
               }
           }
           catch (System.Exception)
           {
               return null;
           }

           List<Element> selection = new List<Element>();

           foreach (Reference selectedReference in pickedRefs)
           {
               Autodesk.Revit.DB.Element elem = uiDoc.Document.getElement(selectedReference);
               if (elem != null) selection.Add(elem);
           }

           return selection;
       }

        /// <summary>
        /// Builds the named girder references of one girder system for a family symbol, evaluating
        /// parameters against the current axis and related axes; returns null when the references
        /// cannot be defined.
        /// </summary>
        protected GirderSystemReferences computeGirderReferences(GirderSystemDefinition def, FamilySymbol fam)
        {
            Axis axis = m_axisData;
            // Related axes are deduplicated by Id, keeping the first of each; the map is null
            // while m_relatedAxisIds is null.
            Dictionary<string, ReferencedAxis> relatedAxis = m_relatedAxisIds?.GroupBy(da => da.Id).ToDictionary(it => it.First().Id, it => it.First());
            ParameterEvaluator eval = new ParameterEvaluator(axis,
                relatedAxis, null);

            Dictionary<string, FieldFunction> parameterFields = null;
            // Parameter fields are defined only when the system has no dependent axis and at least
            // one segment parameter varies along the axis; otherwise the evaluator gets an empty
            // field set.
            if (def.DependentAxis != null || !def.Segment.Parameters.Any(p => p.type == ParameterVariation.variable))
            {
                parameterFields = new Dictionary<string, FieldFunction>();
            }
            else
            {
                var evaluatorData = ParameterEvaluator.DefineParameterFields(fam, def.Segment.Parameters, eval);
                parameterFields = evaluatorData.Item1;
            }

            eval.SetFields(parameterFields);

            /// read specific values

            Dictionary<string, GirderReferenceDefinition> references = GirderSystem.DefineGirderReferences(def, fam, eval);

            // A null result propagates to preprocess, which reports it as a girder-reference
            // error.
            if (references == null)
            {
                return null;
            }

            GirderSystemReferences rtn = new GirderSystemReferences
            {
                System = def
            };

            // Each reference definition is copied into the result under its key through the
            // indexer.
            foreach (KeyValuePair<string, GirderReferenceDefinition> entry in references)
            {
                rtn[entry.Key] = entry.Value;
            }

            return rtn;
        }

        private BeamsSystemCreatorData getAdaptiveFamilyData( List<Autodesk.Revit.DB.Family> families, Dictionary<string, GirderSystemReferences> girderReferences)
        {
            // In AQS mode the dialog is skipped and null is returned, which preprocess reports as
            // Cancelled.
            if( AQS.IsAQS ) { 
                return null;
            }
            
            List<FamilySymbol> familySymbols = families.getFamilySymbols( );
            // Axis placements are grouped by uid, so duplicate uids keep the first placement; each
            // becomes an exportable, non-supplementary item carrying the axis name and station.
            Dictionary<string, AlignmentOptions.PlacementItem> placements = ( from pl in m_axisData.placements group pl by pl.uid).ToDictionary( pl=> pl.First().uid, pl=> 
                new AlignmentOptions.PlacementItem { 
                    Axis = m_axisData.getAxisName(),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false,
                }
            );
            
            List<SpanDefinition> spanDefinitions = new List<SpanDefinition>();
            BeamsSystemDefinition model = null;
            if (m_relatedElements != null && m_relatedElements.Any())
            {
                // The first span that carries beams-system data supplies the model shown in the
                // dialog, and its Beams dictionary is extended in place with the beams of the
                // other spans.
                model = m_relatedElements.FirstOrDefault( re=> re.BeamsSystem != null)?.BeamsSystem;
                Dictionary<string, List<BeamInSpanDefinition>> existingBeams = model?.Beams;

                foreach (RelatedSpanItem item in m_relatedElements)
                {
                    // Only spans whose start and end placements both still exist on the axis reach
                    // the dialog, with their placement ids and stations refreshed from it; a span
                    // whose end placement was removed is left out.
                    if (placements.Any(pl => item.Definition.PlacementIdAtStart.HasEqualId(pl.Value)) &&
                        placements.Any(pl => item.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)))
                    {
                        AlignmentOptions.PlacementItem placementAtStart = placements.First(pl => item.Definition.PlacementIdAtStart.HasEqualId(pl.Value)).Value;
                        AlignmentOptions.PlacementItem placementAtEnd = placements.First(pl => item.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)).Value;

                        item.Definition.PlacementIdAtStart = new PlacementId(placementAtStart);
                        item.Definition.PlacementIdAtEnd = new PlacementId(placementAtEnd);
                        item.Definition.StationAtStart = placementAtStart.Station;
                        item.Definition.StationAtEnd = placementAtEnd.Station;

                        // Girder-system spans are passed on as beams-system clones; other span
                        // types are passed as they are.
                        spanDefinitions.Add(item.Definition.Type == SpanType.GirderSystem ? item.Definition.CloneAsBeamsSystem() : item.Definition);
                        if (existingBeams != null && item.BeamsSystem != null && model != item.BeamsSystem) {
                            foreach (var beamInfo in item.BeamsSystem.Beams) {
                                // A beam entry from another span is added when its key is new, and
                                // overwrites an existing key only when that key equals this span's
                                // id, so each span's own entry wins.
                                if (!existingBeams.ContainsKey(beamInfo.Key) || item.Definition.Id == beamInfo.Key ) {
                                   existingBeams[beamInfo.Key] = beamInfo.Value;
                                }
                            }
                        }
                    }
                }
            }

            IxBeamsSystemWindow dialog = new IxBeamsSystemWindow(m_UIDocument, m_axisData, familySymbols, m_isDependentAxis, m_relatedAxisIds, spanDefinitions, girderReferences, model);
            dialog.setRevitAsOwner();

            bool? ok = dialog.ShowDialog();
            // A null result and a false result from ShowDialog are both treated as cancellation.
            if (!ok.HasValue || !ok.Value)
            {
                return null;
            }

            BeamsSystemCreatorData rtn = dialog.getData().IxComponent;
            BeamsSystemDefinition rawData = rtn.RawData();
            // Related axes are narrowed to dependent axes plus those named by variable segment
            // parameters of the dialog result; for example, with related axes A, B and dependent
            // D, where only A is referenced, A and D remain.
            if (m_relatedAxisIds.Any()) {
                List<string> related = rawData.Segment.Parameters.Where(p => p.type == ParameterVariation.variable).Select(p => p.axis_id).ToList();
                m_relatedAxisIds = m_relatedAxisIds.Where(ra => ra.IsDependentAxis || related.Contains(ra.Id)).ToList();
            }

            return rtn;
        }

        /// <summary>
        /// Collects adaptive families as beam-system candidates. With loadDefault false they are
        /// returned unfiltered; otherwise substructure, parapet and railing families are removed by
        /// file name without extension, and the default beam families are imported.
        /// </summary>
        public static List<Autodesk.Revit.DB.Family> getBeamsSystemFamilies(Document rvtDoc, bool loadDefault = true) {
            List<Autodesk.Revit.DB.Family> families = rvtDoc.getAdaptiveFamilies(2);
            if (!loadDefault) {
                return families;
            }

            List<string> nonrelevant =  InfraExtension.getSubstructureFamilyName()
                .Concat(InfraExtension.getParapetFamilyName())
                .Concat(InfraExtension.getRailingFamilyNames())
                .Select(fm => Path.GetFileNameWithoutExtension(fm)).ToList();
            families =  families.Where(fm => !nonrelevant.Contains(fm.Name)).ToList();

            List<string> defaultName = InfraExtension.getBeamSystemFamilies();

            // Without default beam family names, only the filtered list is returned.
            if( defaultName == null) {
                return families;
            }

            List<Autodesk.Revit.DB.Family> importedFamilies = AxisComponentCreator.getDefaultFamilies(rvtDoc, families, defaultName);

            // If importing left any collected family object invalid, the list is collected again
            // from the document with the same exclusions instead of appending the imported
            // families.
            if (families.Any(fm => !fm.IsValidObject))
            {
                families = rvtDoc.getAdaptiveFamilies(2).Where(fm => !nonrelevant.Contains(fm.Name)).ToList();
            }
            else if(importedFamilies != null) {
                families.AddRange(importedFamilies);
            }

            return families;
        }
    }
}
