/*
 * Wraps a Cdb file that the native module holds. open gets an index from the module, and every
 * later call passes that index back; an index of 0 means no file is open. open stores the index
 * and the path only when it succeeds. The key listings walk getNextKey forward from a start key
 * until the high key changes or the low key passes the upper bound, and they treat running out of
 * keys as success. m_lockMode holds the result of the latest successful lock or unlock, or of a
 * close.
 */
using System;
using System.Collections.Generic;
using msclr.interop;

namespace BrareRio.DB
{
    /// <summary>
    /// A Cdb kept in a file, reached through the native module by the index that open hands out.
    /// </summary>
    public sealed partial class FileCdb
    {
        public FileCdb()
        {
            m_index = 0;
            m_lockMode = CdbLockMode.Unlocked;
        }

        /// <summary>
        /// Opens the Cdb file at filePath, creating it when missing. An open Cdb is closed first.
        /// </summary>
        public override unsafe CdbError open(string filePath)
        {
            // The old index is released before open can overwrite it.
            close();
            int index = 0;
            CdbError error;
            using (var context = new marshal_context())
            {
                char* path = null;
                // The holder fills path with a native copy of filePath and is cleaned up with the
                // context, so path is used only inside this block.
                context._clean_up_list.AddLast(new NativeStringHolder(&path, filePath));
                error = (CdbError)Module1.sof_cdb_open(path, &index);
            }
            if (error == CdbError.NONE)
            {
                m_index = index;
                m_filePath = filePath;
            }
            return error;
        }

        public override bool isOpen()
        {
            return m_index > 0;
        }

        public override CdbError close()
        {
            // The native close is called even when m_index is already 0, and the index and lock
            // mode are reset whatever it returns.
            CdbError error = (CdbError)Module1.sof_cdb_close(m_index);
            m_index = 0;
            m_lockMode = CdbLockMode.Unlocked;
            return error;
        }

        public override unsafe CdbError getNextKey(ref int kwh, ref int kwl)
        {
            fixed (int* pKwh = &kwh, pKwl = &kwl)
            {
                return (CdbError)Module1.sof_cdb_next_key(m_index, pKwh, pKwl);
            }
        }

        public override CdbError getKeysForKwh(int kwh, HashSet<int> kwls)
        {
            return getKeys(kwh, int.MinValue, int.MaxValue, kwl => kwls.Add(kwl));
        }

        public override unsafe CdbError getKeysForKwhAndRange(int kwh, std.KwlBuffer* kwls, int kwlFrom, int kwlTo)
        {
            return getKeys(kwh, kwlFrom, kwlTo, kwl => kwls->push_back(kwl));
        }

        public override unsafe bool exists(int kwh, int kwl)
        {
            ulong len = 0;
            // This is a length-only read under AllowLocked, so a record that another user has
            // locked still counts as existing.
            return read(kwh, kwl, null, &len, CdbReadWriteMode.AllowLocked) == CdbError.NONE;
        }

        public override CdbError @lock(int kwh, int kwl)
        {
            CdbError error = (CdbError)Module1.sof_cdb_lock(m_index, kwh, kwl);
            if (error == CdbError.NONE)
                m_lockMode = CdbLockMode.Locked;
            return error;
        }

        public override CdbError unlock(int kwh, int kwl)
        {
            CdbError error = (CdbError)Module1.sof_cdb_unlock(m_index, kwh, kwl);
            if (error == CdbError.NONE)
                m_lockMode = CdbLockMode.Unlocked;
            return error;
        }

        /// <summary>
        /// Without data only the record's length is handed back in len.
        /// </summary>
        public override unsafe CdbError read(int kwh, int kwl, void* data, ulong* len, CdbReadWriteMode readWriteMode)
        {
            return (CdbError)Module1.sof_cdb_read(m_index, kwh, kwl, data, len, (int)readWriteMode);
        }

        public override unsafe CdbError write(int kwh, int kwl, void* data, ulong len, CdbReadWriteMode readWriteMode)
        {
            return (CdbError)Module1.sof_cdb_write(m_index, kwh, kwl, data, len, (int)readWriteMode);
        }

        public override CdbError del(int kwh, int kwl)
        {
            return (CdbError)Module1.sof_cdb_delete(m_index, kwh, kwl);
        }

        public override CdbError del(int kwh)
        {
            // The keys are gathered before deleting, so the deletes do not disturb the key walk.
            // After the first error no further record is deleted, and that error is returned.
            var kwls = new HashSet<int>();
            CdbError error = getKeysForKwh(kwh, kwls);
            foreach (int kwl in kwls)
            {
                if (error == CdbError.NONE)
                    error = del(kwh, kwl);
            }
            return error;
        }

        /// <summary>
        /// Walks the keys of kwh from kwlFrom to kwlTo, starting just before (kwh, kwlFrom).
        /// </summary>
        private CdbError getKeys(int kwh, int kwlFrom, int kwlTo, Action<int> add)
        {
            // int.MinValue has no predecessor, so the walk starts at the end of the previous high
            // key instead. For kwlFrom 5 it starts at (kwh, 4), and the first key handed back is
            // the first at or after (kwh, 5).
            int nextKwh = kwlFrom == int.MinValue ? kwh - 1 : kwh;
            int nextKwl = kwlFrom == int.MinValue ? int.MaxValue : kwlFrom - 1;
            CdbError error;
            while ((error = getNextKey(ref nextKwh, ref nextKwl)) == CdbError.NONE && nextKwh == kwh && nextKwl <= kwlTo)
                add(nextKwl);
            // Passing the last key of the Cdb ends the walk normally, so NO_KEY becomes success.
            return error == CdbError.NO_KEY ? CdbError.NONE : error;
        }
    }
}
