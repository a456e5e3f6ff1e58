// Stand-in for Velretra.Base.Setting.Store: keeps the same settings as DWORD and string values in the
// registry under HKCU\Software\Velretra (under Mono the registry is a file, so it persists too).
using Microsoft.Win32;
using Velretra.Base.Setting;

namespace Velretra.Base.Setting.Store
{
    public interface ISettingStore
    {
        string LoadVelretraId(string defaultValue);
        bool? LoadKeepInTaskTray();
        void StoreKeepInTaskTray(bool value);
        bool? LoadLaunchByPrintScreen();
        void StoreLaunchByPrintScreen(bool value);
        bool? LoadOpenBrowser();
        void StoreOpenBrowser(bool value);
        bool? LoadPlaySound();
        void StorePlaySound(bool value);
        bool? LoadDisplayGameStartNotification();
        void StoreDisplayGameStartNotification(bool value);
        bool? LoadDisplayReplayNotRunningNotification();
        void StoreDisplayReplayNotRunningNotification(bool value);
        bool? LoadReplayRecordSystemAudio();
        void StoreReplayRecordSystemAudio(bool value);
        bool? LoadReplayRecordMicAudio();
        void StoreReplayRecordMicAudio(bool value);
        bool? LoadGifRecordSystemAudio();
        void StoreGifRecordSystemAudio(bool value);
        bool? LoadGifRecordMicAudio();
        void StoreGifRecordMicAudio(bool value);
        int? LoadResizeMaxSize();
        void StoreResizeMaxSize(int value);
        ShortcutKeyAppVariant? LoadShortcutKeyAppVariant();
        void StoreShortcutKeyAppVariant(ShortcutKeyAppVariant value);
        MovieResolution LoadGifMovieResolution();
        void StoreGifMovieResolution(MovieResolution value);
    }

    public class SettingStore : ISettingStore
    {
        private const string KeyPath = @"Software\Velretra";

        public string LoadVelretraId(string defaultValue)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue("VelretraId") as string ?? defaultValue;
            }
        }

        public bool? LoadKeepInTaskTray() => LoadDword("KeepInTaskTray") is int value ? value != 0 : (bool?)null;
        public void StoreKeepInTaskTray(bool value) => StoreDword("KeepInTaskTray", value ? 1 : 0);
        public bool? LoadLaunchByPrintScreen() => LoadDword("LaunchByPrintScreen") is int value ? value != 0 : (bool?)null;
        public void StoreLaunchByPrintScreen(bool value) => StoreDword("LaunchByPrintScreen", value ? 1 : 0);
        public bool? LoadOpenBrowser() => LoadDword("OpenBrowser") is int value ? value != 0 : (bool?)null;
        public void StoreOpenBrowser(bool value) => StoreDword("OpenBrowser", value ? 1 : 0);
        public bool? LoadPlaySound() => LoadDword("PlaySound") is int value ? value != 0 : (bool?)null;
        public void StorePlaySound(bool value) => StoreDword("PlaySound", value ? 1 : 0);
        public bool? LoadDisplayGameStartNotification() => LoadDword("DisplayGameStartNotification") is int value ? value != 0 : (bool?)null;
        public void StoreDisplayGameStartNotification(bool value) => StoreDword("DisplayGameStartNotification", value ? 1 : 0);
        public bool? LoadDisplayReplayNotRunningNotification() => LoadDword("DisplayReplayNotRunningNotification") is int value ? value != 0 : (bool?)null;
        public void StoreDisplayReplayNotRunningNotification(bool value) => StoreDword("DisplayReplayNotRunningNotification", value ? 1 : 0);
        public bool? LoadReplayRecordSystemAudio() => LoadDword("ReplayRecordSystemAudio") is int value ? value != 0 : (bool?)null;
        public void StoreReplayRecordSystemAudio(bool value) => StoreDword("ReplayRecordSystemAudio", value ? 1 : 0);
        public bool? LoadReplayRecordMicAudio() => LoadDword("ReplayRecordMicAudio") is int value ? value != 0 : (bool?)null;
        public void StoreReplayRecordMicAudio(bool value) => StoreDword("ReplayRecordMicAudio", value ? 1 : 0);
        public bool? LoadGifRecordSystemAudio() => LoadDword("GifRecordSystemAudio") is int value ? value != 0 : (bool?)null;
        public void StoreGifRecordSystemAudio(bool value) => StoreDword("GifRecordSystemAudio", value ? 1 : 0);
        public bool? LoadGifRecordMicAudio() => LoadDword("GifRecordMicAudio") is int value ? value != 0 : (bool?)null;
        public void StoreGifRecordMicAudio(bool value) => StoreDword("GifRecordMicAudio", value ? 1 : 0);
        public int? LoadResizeMaxSize() => LoadDword("ResizeMaxSize");
        public void StoreResizeMaxSize(int value) => StoreDword("ResizeMaxSize", value);
        public ShortcutKeyAppVariant? LoadShortcutKeyAppVariant() => (ShortcutKeyAppVariant?)LoadDword("ShortcutKeyAppVariant");
        public void StoreShortcutKeyAppVariant(ShortcutKeyAppVariant value) => StoreDword("ShortcutKeyAppVariant", (int)value);
        public MovieResolution LoadGifMovieResolution() => LoadDword("GifMovieResolution") is int height ? MovieResolution.AvailableResolutions.Find(x => x.Height == height) : null;
        public void StoreGifMovieResolution(MovieResolution value) => StoreDword("GifMovieResolution", value.Height);

        private static int? LoadDword(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name) as int?;
            }
        }

        private static void StoreDword(string name, int value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
