using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareRio.DB
{
    public partial class CdbRawDataHelper
    {
        /// <summary>
        /// Returns the bytes of the record, or null when it cannot be read. A null mode reads with
        /// CdbReadWriteMode.Default.
        /// </summary>
        public static unsafe byte[] readRawDataFromCDB(ICdb cdb, int kwh, int kwl, CdbReadWriteMode? readWriteMode)
        {
            CdbReadWriteMode mode = readWriteMode ?? CdbReadWriteMode.Default;
            ulong len = 0;
            if (cdb.read(kwh, kwl, null, &len, mode) != CdbError.NONE)
                return null;
            var data = new byte[len];
            fixed (byte* pData = data)
            {
                if (cdb.read(kwh, kwl, pData, &len, mode) != CdbError.NONE)
                    return null;
            }
            return data;
        }

        /// <summary>
        /// Reads every record under the high key, in low-key order, each with a UTF-8 reader of its
        /// bytes; a record that cannot be read is skipped.
        /// </summary>
        public static void readRecords(ICdb cdb, int kwh, Action<int, BinaryReader> read)
        {
            var kwls = new HashSet<int>();
            cdb.getKeysForKwh(kwh, kwls);
            foreach (int kwl in kwls.OrderBy(k => k))
            {
                byte[] data = readRawDataFromCDB(cdb, kwh, kwl);
                if (data == null)
                    continue;
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                    read(kwl, reader);
            }
        }
    }
}
