using System.Globalization;
using System.Reflection;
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

        public static CultureInfo getCurrentCulture()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
