/*
 * Two values telling whether a tray icon is shown or hidden.
 */
namespace Velretra.MireZo.UI.App.Interop
{
    public enum IconState
    {
        Visible = 0,
        Hidden
    }
}
