using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrareRio.DB;

namespace BrareRio
{
    /// <summary>
    /// The add-in's access to the analysis program's conventions on an open database: ids of up
    /// to four characters packed into one int, as the database keys hold them, and the rule for
    /// variable names.
    /// </summary>
    public class BrarerioInterface
    {
        private static readonly Regex s_variableName = new Regex("^[A-Za-z][A-Za-z0-9_]{0,15}$");

        private readonly FileCdb m_cdb;

        public BrarerioInterface(FileCdb cdb)
        {
            m_cdb = cdb;
        }

        /// <summary>
        /// Ready to write when the database is open and has its index. The option of the analysis
        /// program's own start is not needed here.
        /// </summary>
        public bool Initialize(int option)
        {
            return m_cdb != null && m_cdb.isOpen() && m_cdb.getIndex() >= 0;
        }

        /// <summary>
        /// The id of up to four ASCII characters, padded with blanks, as one int (first character
        /// in the lowest byte). Longer or non-ASCII ids throw.
        /// </summary>
        public static int packId(string id)
        {
            if (id == null || id.Length > 4 || id.Any(c => c > 127))
                throw new ArgumentException("An id has at most four ASCII characters: " + id);
            return BitConverter.ToInt32(Encoding.ASCII.GetBytes(id.PadRight(4)), 0);
        }

        /// <summary>
        /// The four characters packed in the int, blanks included.
        /// </summary>
        public static string unpackString(int packed)
        {
            return Encoding.ASCII.GetString(BitConverter.GetBytes(packed)).TrimEnd('\0');
        }

        /// <summary>
        /// A letter followed by at most 15 letters, digits or underscores.
        /// </summary>
        public static bool IsValidVariableName(string name)
        {
            return name != null && s_variableName.IsMatch(name);
        }
    }
}
