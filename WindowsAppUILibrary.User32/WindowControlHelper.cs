/*
 * Restores a window through User32 and then asks Windows to make it the foreground window.
 */
using System;

namespace WindowsAppUILibrary.User32;

public static class WindowControlHelper
{
    public static void BringToFront(nint windowHandle)
    {
        // Restoring first makes a minimized window visible before it is brought forward.
        PInvoke.User32.ShowWindow(windowHandle, PInvoke.User32.WindowShowStyle.SW_RESTORE);
        PInvoke.User32.SetForegroundWindow(windowHandle);
    }
}
