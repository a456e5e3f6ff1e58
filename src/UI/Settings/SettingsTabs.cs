/*
 * Tabs of the settings screen; General is zero, so it is the default.
 */
namespace Velretra.MireZo.UI.Settings
{
    public enum SettingsTabs
    {
        General = 0,
        PerApplicationSettings,
    }
}
