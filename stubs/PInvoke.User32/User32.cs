// Stand-in for the PInvoke.User32 package: the two user32.dll calls that WindowControlHelper makes.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class User32
    {
        public enum WindowShowStyle
        {
            SW_RESTORE = 9
        }

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
