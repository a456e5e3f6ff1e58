// Stand-in for Velretra.ShortcutKey.Model.Settings: keeps each shortcut key as one string value
// "modifiers,key" (the enum numbers) in the registry under HKCU\Software\Velretra\ShortcutKey.
using System.Windows.Input;
using Microsoft.Win32;

namespace Velretra.ShortcutKey.Model.Settings
{
    public interface IShortcutKeyStore
    {
        ShortcutKey LoadCaptureImageShortcutKey();
        void StoreCaptureImageShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureImageInverseShortcutKey();
        void StoreCaptureImageInverseShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureGifShortcutKey();
        void StoreCaptureGifShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureGifInverseShortcutKey();
        void StoreCaptureGifInverseShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureFullscreenShortcutKey();
        void StoreCaptureFullscreenShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureFullscreenInverseShortcutKey();
        void StoreCaptureFullscreenInverseShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureFullscreenGifShortcutKey();
        void StoreCaptureFullscreenGifShortcutKey(ShortcutKey key);
        ShortcutKey LoadCaptureFullscreenGifInverseShortcutKey();
        void StoreCaptureFullscreenGifInverseShortcutKey(ShortcutKey key);
        ShortcutKey LoadFinishAutoRecordingShortcutKey();
        void StoreFinishAutoRecordingShortcutKey(ShortcutKey key);
    }

    public class ShortcutKeyStore : IShortcutKeyStore
    {
        private const string KeyPath = @"Software\Velretra\ShortcutKey";

        public ShortcutKey LoadCaptureImageShortcutKey() => Load("CaptureImage");
        public void StoreCaptureImageShortcutKey(ShortcutKey key) => Store("CaptureImage", key);
        public ShortcutKey LoadCaptureImageInverseShortcutKey() => Load("CaptureImageInverse");
        public void StoreCaptureImageInverseShortcutKey(ShortcutKey key) => Store("CaptureImageInverse", key);
        public ShortcutKey LoadCaptureGifShortcutKey() => Load("CaptureGif");
        public void StoreCaptureGifShortcutKey(ShortcutKey key) => Store("CaptureGif", key);
        public ShortcutKey LoadCaptureGifInverseShortcutKey() => Load("CaptureGifInverse");
        public void StoreCaptureGifInverseShortcutKey(ShortcutKey key) => Store("CaptureGifInverse", key);
        public ShortcutKey LoadCaptureFullscreenShortcutKey() => Load("CaptureFullscreen");
        public void StoreCaptureFullscreenShortcutKey(ShortcutKey key) => Store("CaptureFullscreen", key);
        public ShortcutKey LoadCaptureFullscreenInverseShortcutKey() => Load("CaptureFullscreenInverse");
        public void StoreCaptureFullscreenInverseShortcutKey(ShortcutKey key) => Store("CaptureFullscreenInverse", key);
        public ShortcutKey LoadCaptureFullscreenGifShortcutKey() => Load("CaptureFullscreenGif");
        public void StoreCaptureFullscreenGifShortcutKey(ShortcutKey key) => Store("CaptureFullscreenGif", key);
        public ShortcutKey LoadCaptureFullscreenGifInverseShortcutKey() => Load("CaptureFullscreenGifInverse");
        public void StoreCaptureFullscreenGifInverseShortcutKey(ShortcutKey key) => Store("CaptureFullscreenGifInverse", key);
        public ShortcutKey LoadFinishAutoRecordingShortcutKey() => Load("FinishAutoRecording");
        public void StoreFinishAutoRecordingShortcutKey(ShortcutKey key) => Store("FinishAutoRecording", key);

        private static ShortcutKey Load(string name)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                if (!(registryKey?.GetValue(name) is string value))
                {
                    return null;
                }
                var parts = value.Split(',');
                return new ShortcutKey((ShortcutModifierKey)int.Parse(parts[0]), new ShortcutMainKey((Key)int.Parse(parts[1])));
            }
        }

        private static void Store(string name, ShortcutKey key)
        {
            using (var registryKey = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                registryKey.SetValue(name, (int)key.ModifierKey + "," + (int)key.Key.Key);
            }
        }
    }
}
