/*
 * Moves image and GIF shortcut keys from an older registry layout into the shortcut-key store,
 * then deletes that layout. MigrateIfNeeded returns early when the old key is absent, so after a
 * successful deletion later calls do nothing.
 */
using System.Windows.Input;
using Microsoft.Win32;
using Velretra.ShortcutKey.Model;
using Velretra.ShortcutKey.Model.Settings;

namespace Velretra.MireZo.UI.App
{
    /// <summary>
    /// Older versions kept the image and GIF shortcut keys as DWORD pairs ({Name}Key,
    /// {Name}Modifiers) under HKCU\Software\Velretra\MireZo\ShortcutKey. They are moved into the
    /// shortcut-key store once and the old key is deleted.
    /// </summary>
    public class OldShortcutKeyDataMigrater
    {
        private const string OldShortcutKeyPath = @"Software\Velretra\MireZo\ShortcutKey";

        private readonly IShortcutKeyStore _shortcutKeyStore;

        public OldShortcutKeyDataMigrater(IShortcutKeyStore shortcutKeyStore)
        {
            _shortcutKeyStore = shortcutKeyStore;
        }

        public void MigrateIfNeeded()
        {
            using (var oldKey = Registry.CurrentUser.OpenSubKey(OldShortcutKeyPath))
            {
                if (oldKey == null)
                {
                    return;
                }

                // Each shortcut is stored only when its Key value can be read; otherwise the store
                // keeps whatever it already holds.
                var captureImage = ReadOldShortcutKey(oldKey, "CaptureImage");
                if (captureImage != null)
                {
                    _shortcutKeyStore.StoreCaptureImageShortcutKey(captureImage);
                }
                var captureGif = ReadOldShortcutKey(oldKey, "CaptureGif");
                if (captureGif != null)
                {
                    _shortcutKeyStore.StoreCaptureGifShortcutKey(captureGif);
                }
            }
            // Runs after the using block has closed the handle. The old key is deleted even when
            // neither shortcut could be read, and false means no error if it is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(OldShortcutKeyPath, false);
        }

        private static ShortcutKey.Model.ShortcutKey ReadOldShortcutKey(RegistryKey oldKey, string name)
        {
            // A DWORD value comes back as a boxed int. A missing value or any other type means
            // this shortcut is skipped.
            if (!(oldKey.GetValue(name + "Key") is int key))
            {
                return null;
            }
            // A missing or non-DWORD modifiers value becomes 0. Both numbers are cast straight to
            // the modifier and key enums.
            var modifiers = oldKey.GetValue(name + "Modifiers") as int? ?? 0;
            return new ShortcutKey.Model.ShortcutKey((ShortcutModifierKey)modifiers, new ShortcutMainKey((Key)key));
        }
    }
}
