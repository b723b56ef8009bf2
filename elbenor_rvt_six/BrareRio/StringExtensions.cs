using System.IO;
using System.Linq;

namespace BrareRio
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text with each character a file name cannot hold replaced, e.g. "A/B" with "-"
        /// gives "A-B".
        /// </summary>
        public static string makeValidFileName(this string name, string replacement)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return string.Concat(name.Select(c => invalid.Contains(c) ? replacement : c.ToString()));
        }
    }
}
