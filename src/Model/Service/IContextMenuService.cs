/*
 * Contract for the per-extension verb entries. The methods without "Old" work on the current
 * registry form. The Old methods only check and remove entries in the earlier form.
 */
namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// Explorer context-menu entries for a file extension
    /// </summary>
    public interface IContextMenuService
    {
        bool IsAppRegistered(string extension, string appName);
        bool IsAppRegisteredOld(string extension, string appName);
        void RegisterApp(string extension, string appName, string displayName, string exePath, string command);
        void UnregisterApp(string extension, string appName);
        void UnregisterAppOld(string extension, string appName);
    }
}
