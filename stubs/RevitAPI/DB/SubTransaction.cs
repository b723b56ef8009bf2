// Stand-in for the Revit API: a part of a started transaction that can be rolled back alone; a
// roll back takes back the elements added or deleted since its start.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class SubTransaction : IDisposable
    {
        private readonly Document m_document;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;
        private Dictionary<int, Element> m_startElements;

        public SubTransaction(Document document) { m_document = document; }

        public TransactionStatus GetStatus() => m_status;

        public TransactionStatus Start()
        {
            if (!m_document.IsModifiable)
                throw new InvalidOperationException("A sub-transaction needs a started transaction.");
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
                throw new InvalidOperationException("The sub-transaction is not started.");
            return m_status = status;
        }

        public void Dispose()
        {
            if (m_status == TransactionStatus.Started)
                RollBack();
        }
    }
}
