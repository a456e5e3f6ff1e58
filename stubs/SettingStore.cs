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

        public bool? LoadKeepInTaskTray() => LoadBool("KeepInTaskTray");
        public void StoreKeepInTaskTray(bool value) => StoreBool("KeepInTaskTray", value);
        public bool? LoadLaunchByPrintScreen() => LoadBool("LaunchByPrintScreen");
        public void StoreLaunchByPrintScreen(bool value) => StoreBool("LaunchByPrintScreen", value);
        public bool? LoadOpenBrowser() => LoadBool("OpenBrowser");
        public void StoreOpenBrowser(bool value) => StoreBool("OpenBrowser", value);
        public bool? LoadPlaySound() => LoadBool("PlaySound");
        public void StorePlaySound(bool value) => StoreBool("PlaySound", value);
        public bool? LoadDisplayGameStartNotification() => LoadBool("DisplayGameStartNotification");
        public void StoreDisplayGameStartNotification(bool value) => StoreBool("DisplayGameStartNotification", value);
        public bool? LoadDisplayReplayNotRunningNotification() => LoadBool("DisplayReplayNotRunningNotification");
        public void StoreDisplayReplayNotRunningNotification(bool value) => StoreBool("DisplayReplayNotRunningNotification", value);
        public bool? LoadReplayRecordSystemAudio() => LoadBool("ReplayRecordSystemAudio");
        public void StoreReplayRecordSystemAudio(bool value) => StoreBool("ReplayRecordSystemAudio", value);
        public bool? LoadReplayRecordMicAudio() => LoadBool("ReplayRecordMicAudio");
        public void StoreReplayRecordMicAudio(bool value) => StoreBool("ReplayRecordMicAudio", value);
        public bool? LoadGifRecordSystemAudio() => LoadBool("GifRecordSystemAudio");
        public void StoreGifRecordSystemAudio(bool value) => StoreBool("GifRecordSystemAudio", value);
        public bool? LoadGifRecordMicAudio() => LoadBool("GifRecordMicAudio");
        public void StoreGifRecordMicAudio(bool value) => StoreBool("GifRecordMicAudio", value);
        public int? LoadResizeMaxSize() => LoadDword("ResizeMaxSize");
        public void StoreResizeMaxSize(int value) => StoreDword("ResizeMaxSize", value);
        public ShortcutKeyAppVariant? LoadShortcutKeyAppVariant() => (ShortcutKeyAppVariant?)LoadDword("ShortcutKeyAppVariant");
        public void StoreShortcutKeyAppVariant(ShortcutKeyAppVariant value) => StoreDword("ShortcutKeyAppVariant", (int)value);
        public MovieResolution LoadGifMovieResolution() => LoadDword("GifMovieResolution") is int height ? MovieResolution.AvailableResolutions.Find(x => x.Height == height) : null;
        public void StoreGifMovieResolution(MovieResolution value) => StoreDword("GifMovieResolution", value.Height);

        private static bool? LoadBool(string name) => LoadDword(name) is int value ? value != 0 : (bool?)null;
        private static void StoreBool(string name, bool value) => StoreDword(name, value ? 1 : 0);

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
