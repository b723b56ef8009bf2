using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrareRio
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The PNG embedded in the assembly under the full resource name; null when there is none.
        /// </summary>
        public static ImageSource GetEmbeddedPng(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                return new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            }
        }

        /// <summary>
        /// Makes the culture the thread's UI culture, so that the form's resources load in it.
        /// </summary>
        public static void applyCulture(CultureInfo culture, System.Windows.Forms.Control form)
        {
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// True when the culture is the other one or one of its regional or more specific cultures.
        /// </summary>
        public static bool isCultureEqualOrChild(CultureInfo culture, CultureInfo other)
        {
            for (CultureInfo it = culture; !it.Equals(CultureInfo.InvariantCulture); it = it.Parent)
            {
                if (it.Equals(other))
                    return true;
            }
            return other.Equals(CultureInfo.InvariantCulture);
        }

        public static CultureInfo getCurrentCulture()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
