using System.Collections.Generic;

namespace BrareRio.DB
{
    public static partial class CdbHelper
    {
        /// <summary>
        /// Copies each listed low key of the high key from the source; keys the source does not hold
        /// are left as they are in the target.
        /// </summary>
        public static void sync(ICdb from, ICdb to, int kwh, List<int> kwl_keys)
        {
            foreach (var kwl in kwl_keys)
                copy(from, to, kwh, kwl, kwl);
        }

        /// <summary>
        /// Copies the record (kwh, kwl_from) of the source into the target as (kwh, kwl_to). A record
        /// the source cannot read is not copied.
        /// </summary>
        public static unsafe void copy(ICdb from, ICdb to, int kwh, int kwl_from, int kwl_to)
        {
            byte[] data = CdbRawDataHelper.readRawDataFromCDB(from, kwh, kwl_from);
            if (data == null)
                return;
            fixed (byte* pData = data)
            {
                to.write(kwh, kwl_to, pData, (ulong)data.Length, CdbReadWriteMode.Default);
            }
        }
    }
}
