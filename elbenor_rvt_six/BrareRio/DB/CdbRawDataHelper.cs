/*
 * Offers a short form of raw data reading that passes null as the last argument.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace BrareRio.DB
{
    public partial class CdbRawDataHelper
    {
        public static byte[] readRawDataFromCDB(ICdb cdb, int kwh, int kwl)
        {
            return readRawDataFromCDB(cdb, kwh, kwl, null);
        }
    }
}
