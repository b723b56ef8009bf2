using System;
using System.IO;

namespace BrareRio.FileSystem
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// True when the file can be written: an existing file opens for writing (it is left
        /// unchanged), or a new file can be created in an existing folder (it is removed again).
        /// </summary>
        public static bool hasWriteAccess(this string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (File.Open(path, FileMode.Open, FileAccess.Write)) { }
                    return true;
                }
                var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(folder))
                    return false;
                using (File.Create(path)) { }
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
