using System;
using BrareRio.Analysis.Import;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Base of the objects a process manager runs: they report the progress of each task and stop
    /// their work once Abort is set.
    /// </summary>
    public abstract class TaskReporter
    {
        public delegate void ProgressUpdate(Tuple<ProcessManager.TaskType, int> progress);

        /// <summary>
        /// Raised with the task and its progress in percent.
        /// </summary>
        public event ProgressUpdate OnProgressUpdate;

        public ProcessLogger Log { get; set; }

        /// <summary>
        /// Set by abort or cancel; the work checks it and stops.
        /// </summary>
        public bool Abort { get; private set; }

        public void abort()
        {
            Abort = true;
        }

        public void cancel()
        {
            Abort = true;
        }

        /// <summary>
        /// True while the work was neither aborted nor cancelled.
        /// </summary>
        public bool isDone()
        {
            return !Abort;
        }

        /// <summary>
        /// Logs a message of the data processing task.
        /// </summary>
        protected void log_process(string message)
        {
            Log?.log(ProcessManager.TaskType.ProcessData, message);
        }

        /// <summary>
        /// Logs a message of the geometry generation task.
        /// </summary>
        protected void log_geo(string message)
        {
            Log?.log(ProcessManager.TaskType.GenerateGeometry, message);
        }

        /// <summary>
        /// Logs a message of the element creation task.
        /// </summary>
        protected void log_mod(string message)
        {
            Log?.log(ProcessManager.TaskType.CreateElements, message);
        }

        protected void updateProgress(ProcessManager.TaskType task, int progress)
        {
            OnProgressUpdate?.Invoke(Tuple.Create(task, progress));
        }

        /// <summary>
        /// Reports tprog out of max as a percentage, e.g. 27.5 of 100 gives 27.
        /// </summary>
        protected void updateProgress(ProcessManager.TaskType task, double max, double tprog)
        {
            updateProgress(task, (int)(100 * tprog / max));
        }
    }
}
