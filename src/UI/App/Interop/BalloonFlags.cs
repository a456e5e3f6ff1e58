using System;

namespace Velretra.MireZo.UI.App.Interop
{
    /// <summary>
    /// Values must equal the Win32 NIIF_* constants.
    /// </summary>
    [Flags]
    public enum BalloonFlags
    {
        None = 0x00,     // NIIF_NONE
        Info = 0x01,     // NIIF_INFO
        Warning = 0x02,  // NIIF_WARNING
        Error = 0x03,    // NIIF_ERROR
        User = 0x04,     // NIIF_USER
        NoSound = 0x10,  // NIIF_NOSOUND
        LargeIcon = 0x20, // NIIF_LARGE_ICON
        RespectQuietTime = 0x80, // NIIF_RESPECT_QUIET_TIME
    }
}
