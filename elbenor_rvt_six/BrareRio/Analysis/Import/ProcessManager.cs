using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.Revit.Infra;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// Runs a piece of work as a queue of tasks: initialize defines the tasks, processModelGeneration
    /// shows them in a task reporter window, runs the work and reports its end.
    /// </summary>
    public abstract class ProcessManager : IDisposable
    {
        /// <summary>
        /// The tasks a manager can queue; the reporter lists them in queue order.
        /// </summary>
        public enum TaskType
        {
            ProcessData,
            GenerateGeometry,
            CreateElements,
            ExportData,
            UpdateComponents
        }

        /// <summary>
        /// State of the work as the reporter shows it.
        /// </summary>
        public enum ComputationStatus
        {
            NotAssigned,
            Waiting,
            Running,
            Completed,
            Aborted,
            Failed
        }

        protected Autodesk.Revit.ApplicationServices.Application m_app;
        protected Document m_revitDocument;
        protected Queue<TaskType> m_tasks;
        protected ProcessLogger m_Logger;

        protected ProcessManager(Autodesk.Revit.ApplicationServices.Application app, Document revitDoc)
        {
            m_app = app;
            m_revitDocument = revitDoc;
            m_tasks = new Queue<TaskType>();
            m_Logger = new ProcessLogger();
            IsInitialized = false;
        }

        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Defines the pending tasks and prepares the work; processModelGeneration runs only after it.
        /// </summary>
        public abstract bool initialize();

        protected abstract bool run();

        protected abstract Queue<TaskType> definePendingTasks();

        /// <summary>
        /// The object doing the work, whose progress and abort the reporter follows; null if none.
        /// </summary>
        protected abstract TaskReporter getTaskReporter();

        /// <summary>
        /// Routes the log to the reporter's output, the reporter's status to the task reporter's
        /// abort or cancel, and the task reporter's progress to the reporter's items.
        /// </summary>
        protected virtual void setEventHandlers(TaskReporterWindow.TaskReporterItem reporter)
        {
            if (reporter == null)
                return;

            m_Logger.Onlog += msg => reporter.Output = msg;

            var task = getTaskReporter();
            if (task == null)
                return;

            reporter.OnStatusChanged += st =>
            {
                if (st == ComputationStatus.Aborted || st == ComputationStatus.Completed)
                    task.abort();
                else if (st == ComputationStatus.Failed)
                    task.cancel();
            };
            task.OnProgressUpdate += p =>
            {
                var item = reporter.ProgressData.Items.FirstOrDefault(it => it.Source.Id == p.Item1);
                if (item != null)
                    item.Progress = p.Item2;
            };
        }

        /// <summary>
        /// Whether processModelGeneration shows the tasks in a task reporter window; without it the
        /// work runs with its log alone.
        /// </summary>
        public bool ShowTaskReport { get; set; } = true;

        /// <summary>
        /// Runs the work, in a task reporter window that lists the pending tasks and closes when it
        /// is done, or without one. Fails when the manager is not initialized or the work does not
        /// finish.
        /// </summary>
        public Result processModelGeneration(out string message)
        {
            message = string.Empty;
            if (!IsInitialized)
            {
                message = "The process is not initialized.";
                return Result.Failed;
            }
            if (ShowTaskReport)
                return processWithReporter(out message);
            return tryRun(out message) ? Result.Succeeded : Result.Failed;
        }

        private Result processWithReporter(out string message)
        {
            var reporter = openReporter();
            setEventHandlers(reporter);
            reporter.start();

            bool done = tryRun(out message);
            if (done)
            {
                reporter.finish();
            }
            else if (reporter.Status != ComputationStatus.Aborted)
            {
                reporter.Status = ComputationStatus.Failed;
            }
            reporter.setDone();
            return done ? Result.Succeeded : Result.Failed;
        }

        /// <summary>
        /// An exception of the work is logged and ends it as not done.
        /// </summary>
        private bool tryRun(out string message)
        {
            message = string.Empty;
            try
            {
                return run();
            }
            catch (Exception ex)
            {
                m_Logger.log(ex.Message, ProcessLogger.Level.Error);
                message = ex.Message;
                return false;
            }
        }

        private TaskReporterWindow.TaskReporterItem openReporter()
        {
            var window = new TaskReporterWindow(m_tasks);
            window.Show();
            return window.getReporter();
        }

        public void Dispose()
        {
            // The manager runs once: afterwards it holds no tasks and counts as not initialized.
            m_tasks = null;
            IsInitialized = false;
        }
    }
}
