// Stand-in for the Revit API: a transaction on a document; it records its state, and a document
// holds one started transaction at a time. Nothing is undone on a roll back.
using System;

namespace Autodesk.Revit.DB
{
    public class Transaction : IDisposable
    {
        private readonly Document m_document;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            m_document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus GetStatus() => m_status;

        public TransactionStatus Start()
        {
            if (m_document.IsModifiable)
                throw new InvalidOperationException("A transaction is started already.");
            m_document.IsModifiable = true;
            return m_status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => finish(TransactionStatus.Committed);

        public TransactionStatus RollBack() => finish(TransactionStatus.RolledBack);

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
