/*
 * Holds one error record read from a cdb: a level, an error number, text, a program name and the
 * elements it refers to.
 */
using System.Collections.Generic;

namespace BrareRio.DB
{
    public class CdbErrorData
    {
        public struct ElemData
        {
            public int m_type;
            public int m_num;
            public string m_GUID;
        }

        public CdbErrorData()
        {
            // A new record counts as empty, with level and number at zero and no elements.
            m_empty = true;
            m_level = 0;
            m_errorNum = 0;
            m_elementList = new List<ElemData>();
        }

        public bool m_empty;
        public int m_level;
        public int m_errorNum;
        public string m_txt;
        public string m_programName;
        public List<ElemData> m_elementList;
    }
}
