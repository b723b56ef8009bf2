/*
 * Regenerates every item of a single repeater definition and tags the created elements with their
 * repeat data. It reuses the base manager's task setup, progress reporting and geometry pipeline.
 * It passes the base an empty component list and keeps its own list of definitions computed by
 * StructuralComponentRepeater. initialize must run after Existing is set and before run, since it
 * computes the items and the obsolete elements that run deletes first. Unlike the base, no item is
 * checked for changes: each definition is rebuilt.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using Bond;

namespace BrareRio.Revit.Infra
{
   public class ComponentRepeaterProcessManager : AxisComponentsProcessManager
   {
      /// <summary>
      /// Definitions produced by the repeater in initialize; a separate field from the base class's
      /// private list of the same name, which stays empty here.
      /// </summary>
      private List<ComponentDefinition> m_components;
      /// <summary>
      /// Built once from Definition in the constructor; it computes the items and collects
      /// ObsoleteItems.
      /// </summary>
      private StructuralComponentRepeater m_repeater;
      
      private ComponentRepeaterDefinition Definition { get; set; }
      
      /// <summary>
      /// Parameter fields and profile extension applied to every generated component, whereas the
      /// base takes them from each item.
      /// </summary>
      public Dictionary<string, FieldFunction> ParameterFields { get; set; }
      public double? Extension { get; set; }
      
      /// <summary>
      /// Items already placed for this repeater, passed to CreateItems when computing the new
      /// layout.
      /// </summary>
      public List<RelatedComponent> Existing { get; set; }

      public ComponentRepeaterProcessManager(Autodesk.Revit.ApplicationServices.Application app,
                                             Autodesk.Revit.DB.Document revitDoc,
                                             ComponentRepeaterDefinition data,
                                             ParametricModelGenerationOptions op) : base(app, revitDoc, op, new List<RelatedComponent>())
      {
         Definition = data;
         m_repeater = new StructuralComponentRepeater(revitDoc, Definition);
      }

      public override bool initialize()
      {
         // With an empty component list, the base call only sets up tasks and marks the manager
         // initialized; the repeater then produces the definitions.
         base.initialize();
         m_components = m_repeater.CreateItems(Existing);
         return IsInitialized;
      }
      
      /// <summary>
      /// Overload taking a bare definition; it matches the base version except that fields and
      /// extension come from this manager's properties.
      /// </summary>
      public StructuralComponent initializeComponent(ComponentDefinition def, 
                                                     ParametricModelGenerationOptions op)
      {
         var component = StructuralComponent.CreateComponent(def, op, RelatedAxes);
         if (component == null)
            return null;

         component.Log = m_Logger;
         component.Fields = ParameterFields;
         component.ProfileExtension = Extension;
         return component;
      }

      protected override bool run()
      {
         m_Logger.log("ComponentRepeaterProcessManager: Updating Structural Components", ProcessLogger.Level.Info);
         
         // Elements replaced by the new layout are removed before any new item is placed.
         ClearObsoleteItems(m_repeater.ObsoleteItems);
         if (m_components == null || !m_components.Any())
            return false;

         bool isSuccessfull = false;
         var i = -1; var n = m_components.Count;
         foreach (var item in m_components)
         {
            if (m_currentReporter.Status == ComputationStatus.Aborted 
                || m_currentReporter.Status == ComputationStatus.Failed)
            {
               isSuccessfull = isDone();
               break;
            }

            updateComponentsProgress(10, ++i, n);
            m_Logger.log("Updating Component " + item.Id, ProcessLogger.Level.Info);

            // Profile settings come from m_op for all items, and ComponentSource is null because
            // each item is built anew instead of from an existing instance.
            ParametricModelGenerationOptions current = new ParametricModelGenerationOptions
            {
               UpdateElements = m_op.UpdateElements,
               CombineElements = m_op.CombineElements,
               Converter = m_op.Converter,
               CrossSectionMode = m_op.CrossSectionMode,
               Material = m_revitDocument.getElement<Material>(new ElementId(item.MaterialId)),
               Name = item.Id,
               ProfilePath = m_op.ProfilePath,
               ProfileTypeName = m_op.ProfileTypeName,
               ProfileFamilySource = m_op.ProfileFamilySource,
               ComponentDocument = m_revitDocument,
               ComponentSource = null
            };

            // A definition that CreateComponent cannot turn into a component is skipped without
            // affecting the result.
            StructuralComponent component = initializeComponent(item, current);
            if (component == null)
               continue;

            setEventHandlers(component);
            restartProgress();
            
            m_Logger.log("Setup Component", ProcessLogger.Level.Info);
            if (m_tasks.Contains(TaskType.ProcessData))
            {
               if (!component.processData())
               {
                  m_Logger.log("ComponentRepeater: Error processing data", ProcessLogger.Level.Info);
                  continue;
               }
            }

            if (!m_tasks.Contains(TaskType.CreateElements))
               continue;
            
            updateComponentsProgress(20, i, n);
            m_Logger.log("Generate Geometry", ProcessLogger.Level.Info);
            if (!component.Isinitilized)
            {
               m_Logger.log("ComponentRepeater: Component is not initialized", ProcessLogger.Level.Info);
               continue;
            }

            var component_file = component.createAdaptiveGeometry(m_app);
            if (component_file == null || !component_file.Any())
            {
               m_Logger.log("ComponentRepeater: Adaptive Geometry could not be created.", ProcessLogger.Level.Info);
               continue;
            }

            updateComponentsProgress(50, i, n);
            m_Logger.log("Create Model in Project", ProcessLogger.Level.Info);
            // Same mapping as the base: createModel progress fills the 50–80 band of this item's
            // slice of the overall bar.
            var component_ids = component.createModel(component_file, m_revitDocument, p =>
            {
               updateComponentsProgress(50 + 30 * p, i, n);
            });

            if (component_ids == null || !component_ids.Any())
            {
               m_Logger.log("ComponentRepeater: Component could not be created.", ProcessLogger.Level.Info);
               continue;
            }

            CreatedItems.AddRange(component_ids);
            // process the results
            updateComponentsProgress(80, i, n);
            m_Logger.log("Component Created", ProcessLogger.Level.Info);

            // The result tracks the last item that reached this point; items skipped earlier do
            // not change it.
            isSuccessfull = component.isDone();
            foreach (var it in component_ids)
            {
               var e = m_revitDocument.getElement(it);
               if (e == null)
                  continue;

               // Each element records the repeater definition together with its own item
               // definition, instead of the base's axis component key.
               StructuralComponentRepeater.SetRepeatItemData(Definition, item, e);
            }

            updateComponentsProgress(100, i, n);

            m_Logger.log("Component Repeater data was saved into element", ProcessLogger.Level.Info);
         }
         
         // The overall bar is set to full even if the loop stopped early.
         updateProgress(TaskType.UpdateComponents, 100);

         m_Logger.log("ComponentRepeaterProcessManager: Update Structural Components Done.", ProcessLogger.Level.Info);
         return isSuccessfull;
      }
   }
}
