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
    }
}
