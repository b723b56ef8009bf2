using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Changes the native frame of a window.
    /// </summary>
    public static class WindowsHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// Removes the minimize button from the window's title bar; the window needs its handle,
        /// which it has from SourceInitialized on.
        /// </summary>
        public static void DisableMinimizeButton(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
