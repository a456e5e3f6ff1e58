/*
 * Native entry points: Shell_NotifyIcon, which takes a NotifyIconData by reference, and
 * DestroyIcon, which releases an icon handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Velretra.MireZo.UI.App.Interop
{
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern bool Shell_NotifyIcon(NotifyCommand command, ref NotifyIconData data);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr handle);
    }
}
