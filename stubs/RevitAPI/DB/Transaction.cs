// Stand-in for the Revit API: a transaction on a document; it records its state, and a document
// holds one started transaction at a time. A roll back takes back the elements added or deleted
// since the start; the values changed on elements stay.
using System;
using System.Collections.Generic;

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

        public TransactionStatus Commit() => finish(TransactionStatus.Committed);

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
