namespace Velretra.MireZo.Model.App
{
    /// <summary>
    /// Where a capture was started from; passed on to the started program.
    /// </summary>
    public enum LaunchOrigin
    {
        TaskTray,
        ShortcutKey,
        ReplayNotification,
    }
}
