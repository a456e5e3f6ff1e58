/*
 * Tray icon behaviour versions; the values 0, 3 and 4 skip numbers.
 */
namespace Velretra.MireZo.UI.App.Interop
{
    public enum NotifyIconVersion
    {
        Win95 = 0x0,
        Win2000 = 0x3,
        Vista = 0x4,
    }
}
