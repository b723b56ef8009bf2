namespace BrareRio.DB
{
    public partial class CdbErrorMessages
    {
        /// <summary>
        /// The high key of the error records. Each record is one message: level, number (ints),
        /// program name, text (strings), the count of elements, then each element's type, number
        /// (ints) and GUID (string); strings are length-prefixed UTF-8.
        /// </summary>
        public const int c_errorKwh = 6;

        /// <summary>
        /// Adds the error records of the Cdb, in low-key order, to the errors.
        /// </summary>
        public void readErrors(ICdb cdb)
        {
            var error = new CdbErrorData();
            CdbRawDataHelper.readRecords(cdb, c_errorKwh, (kwl, reader) =>
            {
                error.m_level = reader.ReadInt32();
                error.m_errorNum = reader.ReadInt32();
                error.m_programName = reader.ReadString();
                error.m_txt = reader.ReadString();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var elem = new CdbErrorData.ElemData();
                    elem.m_type = reader.ReadInt32();
                    elem.m_num = reader.ReadInt32();
                    elem.m_GUID = reader.ReadString();
                    error.m_elementList.Add(elem);
                }
                error.m_empty = false;
                addError(ref error);
            });
        }
    }
}
