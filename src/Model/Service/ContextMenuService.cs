/*
 * Adds, checks and removes a per-extension Explorer verb key in the current user's registry hive.
 * RegisterApp writes only the current path form. The old form can only be checked and deleted.
 */
using Microsoft.Win32;

namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// Current form: HKCU\Software\Classes\SystemFileAssociations\{extension}\shell\{appName}.
    /// Old form: HKCU\Software\Classes\{extension}\shell\{appName}.
    /// </summary>
    public class ContextMenuService : IContextMenuService
    {
        /// <summary>
        /// Example: extension ".png" and appName "A" give
        /// Software\Classes\SystemFileAssociations\.png\shell\A.
        /// </summary>
        private static string ShellKeyPath(string extension, string appName) => $@"Software\Classes\SystemFileAssociations\{extension}\shell\{appName}";
        private static string OldShellKeyPath(string extension, string appName) => $@"Software\Classes\{extension}\shell\{appName}";

        public bool IsAppRegistered(string extension, string appName)
        {
            return KeyExists(ShellKeyPath(extension, appName));
        }

        public bool IsAppRegisteredOld(string extension, string appName)
        {
            return KeyExists(OldShellKeyPath(extension, appName));
        }

        public void RegisterApp(string extension, string appName, string displayName, string exePath, string command)
        {
            // CreateSubKey opens the key when it already exists, so registering again overwrites
            // the display name, icon and command.
            using (var key = Registry.CurrentUser.CreateSubKey(ShellKeyPath(extension, appName)))
            {
                // An empty value name sets the key's default value. Explorer uses this value as
                // the menu text, and the command subkey's default value as the command line.
                key.SetValue("", displayName);
                key.SetValue("Icon", exePath);
                using (var commandKey = key.CreateSubKey("command"))
                {
                    commandKey.SetValue("", command);
                }
            }
        }

        public void UnregisterApp(string extension, string appName)
        {
            // Passing false means removing a verb that does not exist is a no-op rather than an
            // exception.
            Registry.CurrentUser.DeleteSubKeyTree(ShellKeyPath(extension, appName), false);
        }

        public void UnregisterAppOld(string extension, string appName)
        {
            Registry.CurrentUser.DeleteSubKeyTree(OldShellKeyPath(extension, appName), false);
        }

        private static bool KeyExists(string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                // OpenSubKey returns null for a missing key. The using statement disposes the
                // handle when the key exists.
                return key != null;
            }
        }
    }
}
