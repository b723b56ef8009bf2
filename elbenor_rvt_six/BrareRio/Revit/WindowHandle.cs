using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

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

        /// <summary>
        /// Makes Revit's main window the owner of the window, so it stays in front of Revit.
        /// </summary>
        public static void setRevitAsOwner(Window window)
        {
            new WindowInteropHelper(window).Owner = getCurrentWindowHandle().Handle;
        }
    }
}
