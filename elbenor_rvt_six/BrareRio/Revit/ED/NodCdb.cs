using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using BrareRio.DB;

namespace BrareRio.Revit.ED
{
    /// <summary>
    /// The Cdb kept with a Revit document: its records stay in memory beside the document for as long
    /// as the document lives, shared by every NodCdb of that document. Revit calls the add-in on one
    /// thread only, so nobody else can hold a key and locks always succeed.
    /// </summary>
    public sealed class NodCdb : ICdb
    {
        public NodCdb(Document document)
        {
            m_document = document;
        }

        public override CdbError open(string subprogramName)
        {
            m_records = s_documentRecords.GetOrCreateValue(m_document);
            return CdbError.NONE;
        }

        public override bool isOpen()
        {
            return m_records != null;
        }

        public override CdbError close()
        {
            CdbError error = isOpen() ? CdbError.NONE : CdbError.NOT_OPEN;
            m_records = null;
            return error;
        }

        /// <summary>
        /// The records are the document's own, so there is nothing to write out.
        /// </summary>
        public override void flush()
        {
        }

        /// <summary>
        /// Drops the document's records and closes.
        /// </summary>
        public override void remove()
        {
            s_documentRecords.Remove(m_document);
            close();
        }

        public override CdbError getNextKey(ref int kwh, ref int kwl)
        {
            if (!isOpen())
                return CdbError.NOT_OPEN;
            var after = (kwh, kwl);
            foreach (var key in m_records.Keys)
            {
                if (key.CompareTo(after) > 0)
                {
                    (kwh, kwl) = key;
                    return CdbError.NONE;
                }
            }
            return CdbError.NO_KEY;
        }

        public override CdbError getKeysForKwh(int kwh, HashSet<int> kwls)
        {
            return getKeys(kwh, int.MinValue, int.MaxValue, kwl => kwls.Add(kwl));
        }

        public override unsafe CdbError getKeysForKwhAndRange(int kwh, std.KwlBuffer* kwls, int kwlFrom, int kwlTo)
        {
            return getKeys(kwh, kwlFrom, kwlTo, kwl => kwls->push_back(kwl));
        }

        public override bool exists(int kwh, int kwl)
        {
            return isOpen() && m_records.ContainsKey((kwh, kwl));
        }

        public override CdbError @lock(int kwh, int kwl)
        {
            return isOpen() ? CdbError.NONE : CdbError.NOT_OPEN;
        }

        public override CdbError unlock(int kwh, int kwl)
        {
            return isOpen() ? CdbError.NONE : CdbError.NOT_OPEN;
        }

        /// <summary>
        /// Without data only the record's length is handed back in len.
        /// </summary>
        public override unsafe CdbError read(int kwh, int kwl, void* data, ulong* len, CdbReadWriteMode readWriteMode)
        {
            byte[] record;
            if (!isOpen())
                return CdbError.NOT_OPEN;
            if (!m_records.TryGetValue((kwh, kwl), out record))
                return CdbError.NO_KEY;
            bool fits = *len >= (ulong)record.Length;
            if (data != null && fits)
                Marshal.Copy(record, 0, (IntPtr)data, record.Length);
            *len = (ulong)record.Length;
            return data == null || fits ? CdbError.NONE : CdbError.BUFFER_TOO_SMALL;
        }

        public override unsafe CdbError write(int kwh, int kwl, void* data, ulong len, CdbReadWriteMode readWriteMode)
        {
            if (!isOpen())
                return CdbError.NOT_OPEN;
            var record = new byte[len];
            if (len > 0)
                Marshal.Copy((IntPtr)data, record, 0, record.Length);
            m_records[(kwh, kwl)] = record;
            return CdbError.NONE;
        }

        public override CdbError del(int kwh, int kwl)
        {
            if (!isOpen())
                return CdbError.NOT_OPEN;
            return m_records.Remove((kwh, kwl)) ? CdbError.NONE : CdbError.NO_KEY;
        }

        public override CdbError del(int kwh)
        {
            var kwls = new HashSet<int>();
            CdbError error = getKeysForKwh(kwh, kwls);
            foreach (int kwl in kwls)
                m_records.Remove((kwh, kwl));
            return error;
        }

        /// <summary>
        /// The records are the document's own and stay in memory with it.
        /// </summary>
        public override void free(int kwh, int kwl)
        {
        }

        private CdbError getKeys(int kwh, int kwlFrom, int kwlTo, Action<int> add)
        {
            if (!isOpen())
                return CdbError.NOT_OPEN;
            foreach (var key in m_records.Keys)
            {
                if (key.Item1 == kwh && key.Item2 >= kwlFrom && key.Item2 <= kwlTo)
                    add(key.Item2);
            }
            return CdbError.NONE;
        }

        private static readonly ConditionalWeakTable<Document, SortedDictionary<(int, int), byte[]>> s_documentRecords =
            new ConditionalWeakTable<Document, SortedDictionary<(int, int), byte[]>>();

        private readonly Document m_document;
        private SortedDictionary<(int, int), byte[]> m_records;
    }
}
