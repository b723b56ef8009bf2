/*
 * Drives one structural component through its build steps inside a Revit document. initialize
 * creates the component from the definition, the options and RelatedAxes, then hands it the
 * logger, parameter fields and profile extension. run then processes the component's data, creates
 * adaptive geometry and builds model elements from that geometry. The task queue from
 * definePendingTasks decides how far run goes, and the component also serves as the task reporter.
 * initialize must come first, because run returns false while no component exists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.Geometry;
using brarerio.model.bridge;
using brarerio.model.geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    public class ComponentTaskManager : ProcessManager
    {

        private StructuralComponent m_component;
        
        private ComponentDefinition m_data;
        private ParametricModelGenerationOptions m_op;

        /// <summary>
        /// Read by initialize when the component is created, so it must be filled before that call.
        /// </summary>
        public List<ReferencedAxis> RelatedAxes
        {
            get;
            set;
        } = new List<ReferencedAxis>();
            
        /// <summary>
        /// Empty until run replaces it with the element ids returned by createModel; it is null if
        /// createModel returns null.
        /// </summary>
        public List<ElementId> CreatedComponents
        {
            get;
            private set;
        }
        /// <summary>
        /// May be left null: initialize substitutes an empty dictionary.
        /// </summary>
        public Dictionary<string, FieldFunction> ParameterFields
        {
            get;
            set;
        }
        public double? Extension
        {
            get; 
            set;
        }
        public ComponentTaskManager(Autodesk.Revit.ApplicationServices.Application app, Document revitDoc, ComponentDefinition data, ParametricModelGenerationOptions op)
                    : base(app, revitDoc)
        {
            m_component = null;
            CreatedComponents = new List<ElementId>();
            m_data = data;
            m_op = op;
        }

        public override bool initialize()
        {
            // The task queue is assigned even when component creation below fails and false is
            // returned.
            m_tasks = definePendingTasks();
            m_component = StructuralComponent.CreateComponent(m_data, m_op, RelatedAxes);

            if (m_component == null) return false;
            m_component.Log = m_Logger;
            m_component.Fields = ParameterFields ?? new Dictionary<string, FieldFunction>();
            m_component.ProfileExtension = Extension;

            IsInitialized = true;
            return IsInitialized;
        }

        protected override bool run()
        {
            if (m_component == null) return false;
            // A failed ProcessData step aborts the component and stops before any geometry is
            // made.
            if (m_tasks.Contains(TaskType.ProcessData) && !m_component.processData())
            {
                m_Logger.log("ComponentManager: Error processing data", ProcessLogger.Level.Info);
                
                m_component.abort();
                return false;
            }

            // Without CreateElements in the queue, processing the data alone counts as success.
            if (!m_tasks.Contains(TaskType.CreateElements)) return true;

            if (!m_component.Isinitilized)
            {
                m_Logger.log("ComponentManager: Component is not initialized", ProcessLogger.Level.Info);
                m_component.abort();
                return false;
            }

            // Adaptive geometry is created against the application, and its ids then feed
            // createModel, which places the elements in the document.
            List<string> adaptiveComponentIds = m_component.createAdaptiveGeometry(m_app);
            if (adaptiveComponentIds == null || !adaptiveComponentIds.Any())
            {
                m_Logger.log("ComponentManager: Adaptive Geometry could not be created.", ProcessLogger.Level.Info);
                m_component.abort();
                return false;
            }

            CreatedComponents = m_component.createModel(adaptiveComponentIds, m_revitDocument);
            // A failed createModel aborts the component but does not return here; the result is
            // left to isDone().
            if (CreatedComponents == null || !CreatedComponents.Any())
            {
                m_Logger.log("ComponentManager: Component could not be created.", ProcessLogger.Level.Info);
                m_component.abort();
            }

            return m_component.isDone();
        }

        protected override Queue<TaskType> definePendingTasks()
        {
            // The capacity equals the number of TaskType values, enough for one of each.
            Queue<TaskType> tasks = new Queue<TaskType>(Enum.GetValues(typeof(TaskType)).Length);
            
            tasks.Enqueue(TaskType.ProcessData);
            tasks.Enqueue(TaskType.GenerateGeometry);

            tasks.Enqueue(TaskType.CreateElements);

            return tasks;
        }

        protected override TaskReporter getTaskReporter()
        {
            return m_component;
        }
    }

}
