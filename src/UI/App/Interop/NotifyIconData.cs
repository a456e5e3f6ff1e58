/*
 * Managed copy of the Win32 tray-icon structure that is passed to Shell_NotifyIcon. CreateDefault
 * fills the size, window handle and version, and callers set the icon, flags and texts on the copy
 * it returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Velretra.MireZo.UI.App.Interop
{
    /// <summary>
    /// The Win32 NOTIFYICONDATAW layout; field order and sizes must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NotifyIconData
    {
        /// <summary>
        /// The shell reads cbSize to tell which structure layout it received, so CreateDefault sets
        /// it from the marshalled size.
        /// </summary>
        public uint cbSize;
        public IntPtr WindowHandle;
        public uint TaskbarIconId;
        /// <summary>
        /// Flags that tell the shell which of the following fields to read.
        /// </summary>
        public IconDataMembers ValidMembers;
        public uint CallbackMessageId;
        public IntPtr IconHandle;
        /// <summary>
        /// The three strings are marshalled into fixed character buffers of 128, 256 and 64. Longer
        /// text is cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ToolTipText;
        public IconState IconState;
        public IconState StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string BalloonText;
        /// <summary>
        /// This field serves as the version or the balloon timeout, depending on the command.
        /// CreateDefault stores the version in it.
        /// </summary>
        public uint VersionOrTimeout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string BalloonTitle;
        public BalloonFlags BalloonFlags;
        public Guid TaskbarIconGuid;
        public IntPtr CustomBalloonIconHandle;

        public static NotifyIconData CreateDefault(IntPtr handle)
        {
            return new NotifyIconData
            {
                cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData)),
                WindowHandle = handle,
                VersionOrTimeout = (uint)NotifyIconVersion.Vista,
                ToolTipText = string.Empty,
                BalloonText = string.Empty,
                BalloonTitle = string.Empty,
            };
        }
    }
}
