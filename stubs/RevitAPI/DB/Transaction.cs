// Stand-in for the Revit API: a transaction on a document; it records its state, and a document
// holds one started transaction at a time. A roll back takes back the elements added or deleted
// since the start; the values changed on elements stay. A commit hands the failures posted in the
// document to the failures handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public class Transaction : IDisposable
    {
        private readonly Document m_document;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions m_failureHandlingOptions = new FailureHandlingOptions();
        private Dictionary<int, Element> m_startElements;

        public Transaction(Document document, string name)
        {
            m_document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus GetStatus() => m_status;

        public FailureHandlingOptions GetFailureHandlingOptions() => m_failureHandlingOptions.Clone();

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => m_failureHandlingOptions = options.Clone();

        public TransactionStatus Start()
        {
            if (m_document.IsModifiable)
                throw new InvalidOperationException("A transaction is started already.");
            m_document.IsModifiable = true;
            m_startElements = m_document.snapshot();
            return m_status = TransactionStatus.Started;
        }

        /// <summary>The failures posted meanwhile go to the preprocessor, then to the application's handlers.</summary>
        public TransactionStatus Commit()
        {
            var failures = m_document.takeFailures();
            if (failures.Count > 0)
            {
                var accessor = new FailuresAccessor(m_document,
                    failures.Select(f => new FailureMessageAccessor(f.Id, FailureDefinition.messageOf(f.Id), f.m_failingElementIds)));
                m_failureHandlingOptions.m_preprocessor?.PreprocessFailures(accessor);
                m_document.Application.raiseFailuresProcessing(new FailuresProcessingEventArgs(accessor));
            }
            return finish(TransactionStatus.Committed);
        }

        public TransactionStatus RollBack()
        {
            var status = finish(TransactionStatus.RolledBack);
            m_document.restore(m_startElements);
            return status;
        }

        private TransactionStatus finish(TransactionStatus status)
        {
            if (m_status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction is not started.");
            m_document.IsModifiable = false;
            return m_status = status;
        }

        public void Dispose()
        {
            if (m_status == TransactionStatus.Started)
                RollBack();
        }
    }
}
