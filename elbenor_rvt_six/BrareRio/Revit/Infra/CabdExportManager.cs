/*
 * Drives a CabdExportEngine through a fixed queue of tasks on top of ProcessManager. initialize
 * has to run first: it builds the task queue, creates the engine from the export data given to the
 * constructor, and connects the engine to the shared logger. run calls processData and then
 * ExportModel, aborting the engine as soon as either step fails, and on success returns the
 * engine's isDone state. setEventHandlers connects a reporter window item so that log lines,
 * status changes and per-item progress pass between the engine and the UI.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using BrareRio.Analysis.Import;
using BrareRio.Analysis.Import.Dialogs;

namespace BrareRio.Revit.Infra
{
    internal class CabdExportManager : ProcessManager
    {
        /// <summary>
        /// Stays null until initialize runs. Until then run returns false and the reporter handlers
        /// leave the engine alone.
        /// </summary>
        private CabdExportEngine              m_engine     = null;
        private readonly CabdExportEngine.CabdExportData  m_data;

        public CabdExportManager(Autodesk.Revit.ApplicationServices.Application app, CabdExportEngine.CabdExportData data):base(app, data.Document) 
        {
            m_data = data;
        }

        /// <summary>
        /// Mandatory. Prepares logger and collects the preconditions
        /// </summary>
        /// <returns></returns>
        public override bool initialize()
        {
            m_tasks = definePendingTasks();
            m_engine = new CabdExportEngine(m_data);
            m_engine.Log = m_Logger;

            IsInitialized = true;
            return IsInitialized;
        }

        protected override bool run()
        {
            if (m_engine == null)
                return false;

            // Both engine steps are skipped when GenerateGeometry is missing from the queue. The
            // queue built by definePendingTasks here contains it, so both steps run.
            if (!m_tasks.Contains(TaskType.GenerateGeometry))
                return true; // nothing to compute

            if (!m_engine.processData())
            {
                m_engine.abort();
                return false;
            }
                
            if (!m_tasks.Contains(TaskType.GenerateGeometry))
                return true;

            if (!m_engine.ExportModel())
            {
                m_engine.abort();
                return false;
            }

            return m_engine.isDone();
        }

        protected override Queue<TaskType> definePendingTasks()
        {
            // The capacity is the count of TaskType values, and three tasks are enqueued in the
            // order the engine processes them.
            var tasks = new Queue<TaskType>(System.Enum.GetValues(typeof(TaskType)).Length);
            
            tasks.Enqueue(TaskType.ProcessData);
            tasks.Enqueue(TaskType.ExportData);
            tasks.Enqueue(TaskType.GenerateGeometry);
            
            return tasks;
        }

        protected override TaskReporter getTaskReporter() { return null; }

        protected override void setEventHandlers(TaskReporterWindow.TaskReporterItem reporter)
        {
            if (reporter == null)
                return; 

            m_Logger.Onlog += (msg) => reporter.Output = msg;
            reporter.OnStatusChanged += (st) =>
            {
                // Aborted and Completed both call abort on the engine, while Failed calls cancel.
                // The null-conditional covers a status change that arrives while the engine is
                // still null.
                if (st == ProcessManager.ComputationStatus.Aborted ||
                    st == ProcessManager.ComputationStatus.Completed)
                    m_engine?.abort();

                else if (st == ProcessManager.ComputationStatus.Failed)
                    m_engine?.cancel();
            };

            if (m_engine != null)
            {
                m_engine.OnProgressUpdate += (i) =>
                {
                    // Each progress update carries an item id and a value, and an update whose id
                    // matches no reporter item is dropped.
                    var item = reporter.ProgressData.Items.FirstOrDefault(it => it.Source.Id == i.Item1);
                    if (item != null)
                        item.Progress = i.Item2;
                };
            }

        }
    }
}
