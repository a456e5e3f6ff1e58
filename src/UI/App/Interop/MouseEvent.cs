/*
 * Mouse and balloon events a tray icon can report, numbered 0 to 8.
 */
namespace Velretra.MireZo.UI.App.Interop
{
    public enum MouseEvent
    {
        /// <summary>
        /// Being zero, MouseMove is the enum's default value.
        /// </summary>
        MouseMove = 0,
        IconRightMouseDown = 1,
        IconLeftMouseDown = 2,
        IconRightMouseUp = 3,
        IconLeftMouseUp = 4,
        IconMiddleMouseDown = 5,
        IconMiddleMouseUp = 6,
        IconDoubleClick = 7,
        BalloonToolTipClicked = 8,
    }
}
