using System;

namespace Velretra.MireZo.UI.App.Interop
{
    /// <summary>
    /// Values must equal the Win32 NIF_* constants that mark the valid NOTIFYICONDATA members.
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        Message = 0x01,   // NIF_MESSAGE
        Icon = 0x02,      // NIF_ICON
        Tip = 0x04,       // NIF_TIP
        State = 0x08,     // NIF_STATE
        Info = 0x10,      // NIF_INFO
        Realtime = 0x40,  // NIF_REALTIME
        UseLegacyToolTips = 0x80, // NIF_SHOWTIP
    }
}
