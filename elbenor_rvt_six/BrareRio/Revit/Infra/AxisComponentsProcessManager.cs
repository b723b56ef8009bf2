/*
 * Rebuilds a set of axis-based structural components in a Revit document and stores their
 * definitions on the resulting elements. The constructor splits the incoming components into plain
 * ones and ones driven by a repeater. initialize expands each changed repeater group into fresh
 * definitions and marks the elements they replace, so it has to run before run. run deletes those
 * replaced families, then for each component either rewrites stored data on an unchanged element
 * or builds options, processes data, creates adaptive geometry and places the model. run reads
 * m_currentReporter.Status without a null check, so setEventHandlers(TaskReporterItem) must assign
 * the reporter first.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.Analysis.Import.Dialogs;
using static BrareRio.Analysis.Import.Dialogs.TaskReporterWindow;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using Bond;

namespace BrareRio.Revit.Infra
{
   public class AxisComponentsProcessManager : ProcessManager
   {
      /// <summary>
      /// Components that run builds; it starts with the non-repeater items and gains repeater items
      /// in initialize.
      /// </summary>
      private List<RelatedComponent> m_components;
      /// <summary>
      /// Components bound to a repeater, kept apart so initialize can handle each repeater as one
      /// group.
      /// </summary>
      private List<RelatedComponent> m_repeterItems;
      protected ParametricModelGenerationOptions m_op;
      /// <summary>
      /// Reporter whose status run checks and whose progress items are updated; null until
      /// setEventHandlers(TaskReporterItem) assigns it.
      /// </summary>
      public TaskReporterItem m_currentReporter;
      /// <summary>
      /// Elements displaced by regenerated repeater groups; stays null unless initialize finds
      /// repeater items, and is emptied by ClearObsoleteItems at the start of run.
      /// </summary>
      private List<FamilyInstance> m_obsoleteItems;

      /// <summary>
      /// Ids of every element placed by createModel during run, gathered across all components.
      /// </summary>
      public List<ElementId> CreatedItems { get; private set; }
      public List<ReferencedAxis> RelatedAxes { get; set; } = new List<ReferencedAxis>();

      public AxisComponentsProcessManager(Autodesk.Revit.ApplicationServices.Application app,
                                          Autodesk.Revit.DB.Document revitDoc,
                                          ParametricModelGenerationOptions op,
                                          List<RelatedComponent> components) : base(app, revitDoc)
      {
         m_components = components.Where(cm => cm.Repeater == null).ToList();
         m_repeterItems = components.Where(cm => cm.Repeater != null).ToList();
         CreatedItems = new List<ElementId>();
         m_op = op;
         m_currentReporter = null;
         m_obsoleteItems = null;
      }

      public override bool initialize()
      {
         m_tasks = definePendingTasks();

         IsInitialized = true;

         // With no repeater items the plain components are all there is to build, so the task
         // queue is the only setup needed.
         if (!m_repeterItems.Any())
            return IsInitialized;
         
         // Process Repeaters
         m_obsoleteItems = new List<FamilyInstance>();
         // Items sharing a repeater id are handled together, and the first item stands for the
         // whole group when checking for changes; for example, five items on repeater A and two on
         // B give two passes.
         foreach (var grp in m_repeterItems.GroupBy(it => it.Repeater.Id))
         {
            RelatedComponent v = grp.First();
            if (!hasRepeaterChanged(v))
            {
               // Unchanged group: its existing items go through the normal per-item update check
               // in run.
               m_components.AddRange(grp);
               continue;
            }
            
            var repeater = new StructuralComponentRepeater(m_revitDocument, v.Repeater);
            // Changed group: the repeater computes new definitions from the group's items. Each
            // one is wrapped with Instance null, so RequiresUpdate treats it as needing creation.
            // It inherits profile, fields, extension, trigger and repeater from the first item.
            var computed = repeater.CreateItems(grp);

            var items = computed.Select(cm => new RelatedComponent
            {
               Instance = null, Definition = cm, LoadableFamily = v.LoadableFamily, Profile = v.Profile,
               ParameterFields = v.ParameterFields, Extension = v.Extension, Trigger = v.Trigger, Repeater = v.Repeater
            });
            
            // Elements the new layout replaces are collected here and deleted when run starts.
            m_obsoleteItems.AddRange(repeater.ObsoleteItems);
            m_components.AddRange(items);
         }

         return IsInitialized;
      }

      /// <summary>
      /// Builds the component from the definition against RelatedAxes, then attaches the shared
      /// logger and the item's parameter fields and profile extension. A null from CreateComponent
      /// is passed on, and run skips that item.
      /// </summary>
      public StructuralComponent initializeComponent(RelatedComponent item, ParametricModelGenerationOptions op)
      {
         var component = StructuralComponent.CreateComponent(item.Definition, op, RelatedAxes);
         if (component == null)
            return null;

         component.Log = m_Logger;
         component.Fields = item.ParameterFields;
         component.ProfileExtension = item.Extension;
         return component;
      }

      protected override bool run()
      {
         m_Logger.log("AxisComponentsProcessManager: Updating Structural Components", ProcessLogger.Level.Info);
         
         // Replaced repeater families are deleted before any new element is placed.
         ClearObsoleteItems(m_obsoleteItems);
         
         if (m_components == null || !m_components.Any())
            return false;

         // Ends up holding the outcome of the last component that reached either the no-update
         // path or component.isDone. Items that bail out with continue leave it unchanged, and it
         // stays false if none got that far.
         bool isSuccessfull = false;
         var i = -1;
         var n = m_components.Count;
         foreach (var item in m_components)
         {
            // An aborted or failed reporter stops the loop, and the result then comes from isDone,
            // which is false for Failed and true for Aborted.
            if (m_currentReporter.Status == ComputationStatus.Aborted 
                || m_currentReporter.Status == ComputationStatus.Failed)
            {
               isSuccessfull = isDone();
               break;
            }

            // Each component owns a 100-point slice of the overall bar; updateComponentsProgress
            // does the arithmetic.
            updateComponentsProgress(10, ++i, n);
            m_Logger.log("Updating Component " + item.Definition.Id, ProcessLogger.Level.Info);

            // Unchanged elements are not rebuilt: their stored data is refreshed and the item
            // counts as a success.
            if (!RequiresUpdate(item))
            {
               m_Logger.log("Element update is not required", ProcessLogger.Level.Info);
               setDataToRelatedComponent(item);
               isSuccessfull = true;
               updateComponentsProgress(100, i, n);
               m_Logger.log("Component generation data was saved into element", ProcessLogger.Level.Info);
               continue;
            }
            
            // Options are built per item, so material, name, profile family and source instance
            // come from the item, while the general flags come from m_op.
            ParametricModelGenerationOptions current = new ParametricModelGenerationOptions
            {
               UpdateElements = m_op.UpdateElements,
               CombineElements = m_op.CombineElements,
               Converter = m_op.Converter,
               CrossSectionMode = m_op.CrossSectionMode,
               Material = m_revitDocument.getElement<Material>(new ElementId(item.Definition.MaterialId)),
               Name = item.Definition.Id,
               ProfilePath = item.LoadableFamily,
               ProfileTypeName = item.Profile?.Name,
               ProfileFamilySource = item.Profile,
               ComponentDocument = m_revitDocument,
               ComponentSource = item.Instance
            };

            StructuralComponent component = initializeComponent(item, current);
            if (component == null)
               continue;

            // Hooks this component's progress and the reporter's status changes, then resets the
            // three sub-task bars to zero for this component's work.
            setEventHandlers(component);             
            restartProgress();
            m_Logger.log("Setup Component", ProcessLogger.Level.Info);
            if (m_tasks.Contains(TaskType.ProcessData))
            {
               // A failed data step skips only this component; the loop carries on with the next
               // one.
               if (!component.processData())
               {
                  m_Logger.log("ComponentManager: Error processing data", ProcessLogger.Level.Info);
                  continue;
               }
            }

            if (!m_tasks.Contains(TaskType.CreateElements))
               continue;
            
            updateComponentsProgress(20, i, n);
            m_Logger.log("Generate Geometry", ProcessLogger.Level.Info);
            if (!component.Isinitilized)
            {
               m_Logger.log("ComponentManager: Component is not initialized", ProcessLogger.Level.Info);
               continue;
            }

            // Geometry is first built as an adaptive family and then placed into the project
            // document; an empty result at either step skips the item.
            var component_file = component.createAdaptiveGeometry(m_app);
            if (component_file == null || !component_file.Any())
            {
               m_Logger.log("ComponentManager: Adaptive Geometry could not be created.", ProcessLogger.Level.Info);
               continue;
            }

            updateComponentsProgress(50, i, n);
            m_Logger.log("Create Model in Project", ProcessLogger.Level.Info);
            // The callback maps createModel progress into the 50–80 band of this component's slice
            // when p runs from 0 to 1; for example, p = 0.5 gives 65.
            var component_ids = component.createModel(component_file, m_revitDocument, p =>
            {
               updateComponentsProgress(50 + 30 * p, i, n);
            });

            if (component_ids == null || !component_ids.Any())
            {
               m_Logger.log("ComponentManager: Component could not be created.", ProcessLogger.Level.Info);
               continue;
            }

            CreatedItems.AddRange(component_ids);
            // process the results
            updateComponentsProgress(80, i, n);
            m_Logger.log("Component Created", ProcessLogger.Level.Info);

            isSuccessfull = component.isDone();
            foreach (var it in component_ids)
            {
               var e = m_revitDocument.getElement(it);
               if (e == null)
                  continue;
               
               // Axis Component Data
               var data = item.Definition.asSerializable();
               var serializer = new InfraElementDictionaryAccess(e);
               serializer.serializeToDictionary("BRARERIO_SIX_AXIS_COMPONENT_DATA", data);               
               if (item.Repeater != null)
                  StructuralComponentRepeater.SetRepeatData(item.Repeater, e);
            }
            
            updateComponentsProgress(100, i, n);
            
            m_Logger.log("Component generation data was saved into element", ProcessLogger.Level.Info);
            
         }
         // Sets the overall bar to full even when the loop ended early or skipped items.
         updateProgress(TaskType.UpdateComponents, 100);
         
         m_Logger.log("AxisComponentsProcessManager: Update Structural Components Done.", ProcessLogger.Level.Info);
         return isSuccessfull;
      }
      
      /// <summary>
      /// Called only when RequiresUpdate returned false, which requires a non-null Instance, so
      /// Instance.Id is available here. Writes the same definition key as run and, for repeater
      /// items, the repeater definition under its own key. An element missing from the document is
      /// left alone.
      /// </summary>
      protected void setDataToRelatedComponent(RelatedComponent it)
      {
         var e = m_revitDocument.getElement(it.Instance.Id);
         if (e == null)
            return;
         var data = it.Definition.asSerializable();
         var serializer = new InfraElementDictionaryAccess(e);
         serializer.serializeToDictionary("BRARERIO_SIX_AXIS_COMPONENT_DATA", data);
         if (it.Repeater != null)
            serializer.serializeToDictionary(ComponentRepeaterSerializableDefinition.Sof_Key, it.Repeater.asSerializable());
      }
      
      /// <summary>
      /// The order of checks matters. A missing item or instance means create, Refresh forces a
      /// rebuild even alongside Reverse, Reverse keeps the element as is, and only otherwise are
      /// the stored and current definitions compared. Example: a Trigger with both Refresh and
      /// Reverse returns true.
      /// </summary>
      protected bool RequiresUpdate(RelatedComponent it)
      {
         if (it == null || it.Instance == null)
            return true;
         if (it.Trigger.HasFlag(ChangeType.Refresh))
            return true;
         if (it.Trigger.HasFlag(ChangeType.Reverse))
            return false;
         return hasChanged(it);
      }
      
      protected bool hasChanged(RelatedComponent it)
      {
         var def = AxisComponentCreator.deserialize(it.Instance);
         // Something went wrong deserializing, so better to update it to be safe
         if (def == null)
            return true;
         return !it.Definition.IsEqual(def);
      }
      
      /// <summary>
      /// Unlike RequiresUpdate, unreadable stored repeat data forces regeneration before Reverse is
      /// considered, so a Reverse trigger on an element without repeat data still regenerates.
      /// </summary>
      protected bool hasRepeaterChanged(RelatedComponent it)
      {
         if (it.Repeater == null || it.Trigger.HasFlag(ChangeType.Refresh))
            return true;
         var def = StructuralComponentRepeater.ReadRepeatData(it.Instance);
         // Something went wrong deserializing, so better to update it to be safe
         if (def == null)
            return true;
         if (it.Trigger.HasFlag(ChangeType.Reverse))
            return false;
         return !it.Repeater.IsEqual(def);
      }

      /// <summary>
      /// Called per component, so the sub-task bars show the current component instead of
      /// accumulating.
      /// </summary>
      protected void restartProgress()
      {
         updateProgress(TaskType.ProcessData, 0);
         updateProgress(TaskType.GenerateGeometry, 0);
         updateProgress(TaskType.CreateElements, 0);
      }

      /// <summary>
      /// Tasks are queued in pipeline order, with capacity sized to the enum; run only checks
      /// whether a task is present, not its position.
      /// </summary>
      protected override Queue<TaskType> definePendingTasks()
      {
         Queue<TaskType> tasks = new Queue<TaskType>(Enum.GetValues(typeof(TaskType)).Length);
         tasks.Enqueue(TaskType.UpdateComponents);
         tasks.Enqueue(TaskType.ProcessData);
         tasks.Enqueue(TaskType.GenerateGeometry);
         tasks.Enqueue(TaskType.CreateElements);
         return tasks;
      }

      /// <summary>
      /// No separate reporter is supplied; progress goes through m_currentReporter.
      /// </summary>
      protected override TaskReporter getTaskReporter()
      {
         return null;
      }

      /// <summary>
      /// Mirrors every log message into the reporter's output text and makes this reporter the one
      /// that run checks for status and progress.
      /// </summary>
      protected override void setEventHandlers(TaskReporterItem reporter)
      {
         if (reporter == null)
            return;

         m_Logger.Onlog += msg => { reporter.Output = msg; };
         
         m_currentReporter = reporter;
      }

      protected void setEventHandlers(StructuralComponent component)
      {
         if (m_currentReporter == null)
            return;

         // The tuple carries a task type and a value; the matching progress item, if there is one,
         // takes the value.
         component.OnProgressUpdate += i =>
         {
            var item = m_currentReporter.ProgressData.Items.FirstOrDefault(it => it.Source.Id == i.Item1);
            if (item != null)
               item.Progress = i.Item2;
         };
         
         // Aborted and Completed both stop the component through abort, while Failed calls cancel.
         // A handler is added to the same reporter for every component that reaches this point.
         m_currentReporter.OnStatusChanged += st =>
         {
            if (st == ComputationStatus.Aborted || st == ComputationStatus.Completed)
               component.abort();
            else if (st == ComputationStatus.Failed)
               component.cancel();
         };
      }
      
      /// <summary>
      /// Converts a value out of max into an integer percent, truncating; for example, 37.5 out of
      /// 100 becomes 37.
      /// </summary>
      protected void updateProgress(TaskType tk, double max, double current)
      {
         updateProgress(tk, (int)(100 * current / max));
      }

      protected void updateProgress(TaskType tk, int v)
      {
         if (m_currentReporter == null)
            return;

         var item = m_currentReporter.ProgressData.Items
            .FirstOrDefault(it => it.Source.Id == tk);
         if (item != null)
            item.Progress = v;
      }
      
      /// <summary>
      /// Maps progress current (0–100) of component i among n onto the overall bar. Example: n = 4,
      /// i = 1, current = 50 gives (50 + 100) / 4 = 37.5, shown as 37.
      /// </summary>
      protected void updateComponentsProgress(double current, int i, int n)
      {
         updateProgress(TaskType.UpdateComponents, 100, (current + 100 * i) / n);
      }

      /// <summary>
      /// True once the reporter has left Running and Waiting without failing, so Aborted and
      /// Completed both count as done.
      /// </summary>
      protected bool isDone()
      {
         return m_currentReporter.Status != ComputationStatus.Failed &&
                m_currentReporter.Status != ComputationStatus.Running &&
                m_currentReporter.Status != ComputationStatus.Waiting;
      }

      /// <summary>
      /// Deletes the family of each still-valid instance rather than the instance itself, and skips
      /// instances no longer valid in the document. The list is cleared afterwards, so a second
      /// call does nothing.
      /// </summary>
      protected void ClearObsoleteItems(List<FamilyInstance> instances)
      {
         if (instances == null || !instances.Any())
            return;
         
         m_Logger.log("Removing obsoleted Components", ProcessLogger.Level.Info);
         instances.ForEach(it =>
         {
            if (!it.IsValidObject)
               return;
            m_revitDocument.Delete(it.Symbol.Family.Id);
         });
         instances.Clear();
      }
   }
}
