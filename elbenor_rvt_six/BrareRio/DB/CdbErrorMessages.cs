/*
 * Gathers error records into a list and hands that same list object to callers.
 */
using System.Collections.Generic;

namespace BrareRio.DB
{
    public partial class CdbErrorMessages
    {
        public CdbErrorMessages()
        {
            m_errorDataList = new List<CdbErrorData>();
        }

        public IList<CdbErrorData> getErrors()
        {
            return m_errorDataList;
        }

        /// <summary>
        /// The record is stored and the caller's variable is replaced with a new empty one, so
        /// filling the next record does not change the stored one.
        /// </summary>
        private void addError(ref CdbErrorData error)
        {
            m_errorDataList.Add(error);
            error = new CdbErrorData();
        }

        // Member variables
        private List<CdbErrorData> m_errorDataList;
    }
}
