/*
 * Win32 helpers for changing a WPF window's style bits through its native handle. GetHandle
 * creates the handle if needed, so styles can change before the window is shown. UnsetWindowStyles
 * reads the current style word, clears the requested bits and writes the word back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace seldanix.addition
{
    /// <summary>
    /// A flags enum, so several bits can be cleared in one call, for example WS_MAXIMIZEBOX |
    /// WS_SYSMENU.
    /// </summary>
    [Flags]
    enum WindowStyles : uint
    {
        WS_MAXIMIZEBOX = 0x00010000,
        WS_GROUP = 0x00020000,
        WS_SYSMENU = 0x00080000
    }

    class NativeMethods
    {
        private const int GWL_STYLE = -16;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Clears the given style bits of the window.
        /// </summary>
        public static void UnsetWindowStyles(IntPtr hwnd, WindowStyles styles)
        {
            int style = GetWindowLong(hwnd, GWL_STYLE);
            // The flags are cast to int before inverting, and every bit not named in styles is
            // kept.
            SetWindowLong(hwnd, GWL_STYLE, style & ~(int)styles);
        }
    }

    static class WindowExtensions
    {
        public static IntPtr GetHandle(this Window window)
        {
            return new WindowInteropHelper(window).EnsureHandle();
        }
    }
}
