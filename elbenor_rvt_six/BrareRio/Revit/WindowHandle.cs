using System;
using System.Diagnostics;

namespace BrareRio.Revit
{
    /// <summary>
    /// The handle of a native window, such as Revit's main window.
    /// </summary>
    public class WindowHandle
    {
        public WindowHandle(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        /// <summary>
        /// The main window of the running program: Revit's, for the add-in.
        /// </summary>
        public static WindowHandle getCurrentWindowHandle()
        {
            return new WindowHandle(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
