/*
 * Commands for the Win32 Shell_NotifyIcon call, each value matching the NIM_ constant beside it.
 */
namespace Velretra.MireZo.UI.App.Interop
{
    public enum NotifyCommand
    {
        Add = 0x00000000,        // NIM_ADD
        Modify = 0x00000001,     // NIM_MODIFY
        Delete = 0x00000002,     // NIM_DELETE
        SetFocus = 0x00000003,   // NIM_SETFOCUS
        SetVersion = 0x00000004, // NIM_SETVERSION
    }
}
