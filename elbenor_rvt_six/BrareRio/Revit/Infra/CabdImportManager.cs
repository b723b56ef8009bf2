using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Runs the import of an analysis model as a queue of tasks: reading the database, generating
    /// the geometry and creating the elements, with the import options and mappings the import
    /// dialog gives.
    /// </summary>
    internal class CabdImportManager : ProcessManager
    {
        private CabdImportEngine m_engine;
        private readonly CabdModel.ImportOptions m_options;
        private readonly CabdModel.MappingSet m_mapping;

        public CabdImportManager(Autodesk.Revit.ApplicationServices.Application app, Document revitDoc, CabdModel.ImportOptions options, CabdModel.MappingSet mapping)
            : base(app, revitDoc)
        {
            m_options = options;
            m_mapping = mapping;
        }

        public override bool initialize()
        {
            m_tasks = definePendingTasks();
            m_engine = new CabdImportEngine(m_app, m_revitDocument, m_options, m_mapping) { Log = m_Logger };

            IsInitialized = true;
            return IsInitialized;
        }

        protected override bool run()
        {
            if (m_engine == null)
                return false;

            // Each failing stage aborts the engine, so no later stage runs on partial data.
            foreach (var task in m_tasks)
            {
                bool done = task == TaskType.ProcessData ? m_engine.processData()
                          : task == TaskType.GenerateGeometry ? m_engine.generateGeometry()
                          : m_engine.createElements();
                if (!done)
                {
                    m_engine.abort();
                    return false;
                }
            }
            return m_engine.isDone();
        }

        protected override Queue<TaskType> definePendingTasks()
        {
            var tasks = new Queue<TaskType>();
            tasks.Enqueue(TaskType.ProcessData);
            tasks.Enqueue(TaskType.GenerateGeometry);
            tasks.Enqueue(TaskType.CreateElements);
            return tasks;
        }

        protected override TaskReporter getTaskReporter()
        {
            return m_engine;
        }
    }
}
