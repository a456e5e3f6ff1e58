/*
 * Adds, removes and checks the program's autostart value under the current user's Run key. The
 * executable path is stored wrapped in double quotes.
 */
using Microsoft.Win32;

namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// The startup entries of HKCU\Software\Microsoft\Windows\CurrentVersion\Run.
    /// </summary>
    public class StartupService : IStartupService
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public void RegisterApp(string appName, string exePath)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                // The quotes keep a path containing spaces as one command. IsAppRegistered
                // compares against this exact quoted form, so an unquoted value or a different
                // path counts as not registered.
                key.SetValue(appName, $"\"{exePath}\"");
            }
        }

        public void UnregisterApp(string appName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
            {
                // A missing Run key or value is a no-op.
                key?.DeleteValue(appName, false);
            }
        }

        public bool IsAppRegistered(string appName, string exePath)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                return key?.GetValue(appName) as string == $"\"{exePath}\"";
            }
        }
    }
}
