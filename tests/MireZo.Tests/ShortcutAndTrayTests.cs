/*
 * Drives the shortcut keys and tray menu of a running station: the programs and arguments each key
 * starts, fullscreen capture holding back other keys, rebinding after stored keys change, the tray
 * menu's hints and clicks, moving keys from the old registry form, and balloon notices. Key
 * presses go through the manager's OnKeyPressed, whose result tells whether a bound handler marked
 * the press handled. Launched programs are seen through TestEnvironment.Launched, sorted wherever
 * several start at the same time.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Event;
using Velretra.MireZo.Properties;
using Velretra.MireZo.UI.App;
using Velretra.ShortcutKey.Model;
using Xunit;
using ShortcutKeyModel = Velretra.ShortcutKey.Model.ShortcutKey;

namespace Velretra.MireZo.Tests
{
    public class ShortcutAndTrayTests
    {
        /// <summary>
        /// The standard client's executable name, which is the first word of each expected capture
        /// command line.
        /// </summary>
        private const string Capture = ClientAppDetector.ExeFileNameStandard;
        private const ModifierKeys CtrlShift = ModifierKeys.Control | ModifierKeys.Shift;
        private const ModifierKeys CtrlAltShift = ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift;

        public ShortcutAndTrayTests()
        {
            TestEnvironment.ResetRegistry();
        }

        [Fact]
        public void ShortcutKeysStartTheCaptureProgramsWithTheirArguments()
        {
            using (var station = new Station(ClientAppDetector.ExeFileNameStandard))
            {
                TestEnvironment.WriteStandInProgram(station.AppDir, "VelretraGif.exe");
                // Turning this on is what gives the PrintScreen key (Key.Snapshot) a binding
                // below.
                station.SettingStore.StoreLaunchByPrintScreen(true);
                station.Start(LaunchMode.Normal);

                // Of these three presses, two start the capture program with only the origin and
                // one starts VelretraGif.exe with /invert_open_browser; sorting makes the check
                // independent of which launch finishes first.
                Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.C, CtrlShift));
                Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.G, CtrlAltShift));
                Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.Snapshot, ModifierKeys.None));
                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 3);
                Assert.Equal(new[]
                {
                    $"{Capture} /origin=ShortcutKey",
                    $"{Capture} /origin=ShortcutKey",
                    "VelretraGif.exe /origin=ShortcutKey /invert_open_browser",
                }, TestEnvironment.Launched(station.AppDir).OrderBy(line => line));
            }
        }

        [Fact]
        public void FullscreenCaptureBlocksShortcutsUntilTheCaptureProgramExits()
        {
            using (var station = new Station())
            {
                TestEnvironment.WriteStandInProgram(station.AppDir, ClientAppDetector.ExeFileNameStandard, sleepSeconds: 1);
                station.Start(LaunchMode.Normal);

                station.ShortcutKeyManager.OnKeyPressed(Key.F, CtrlAltShift);
                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 1);
                // This press comes while the fullscreen capture is still running and is dropped,
                // not queued: after the 1500 ms wait only the second press adds a launch, which
                // brings the total to 2.
                station.ShortcutKeyManager.OnKeyPressed(Key.C, CtrlShift);
                Thread.Sleep(1500);
                station.ShortcutKeyManager.OnKeyPressed(Key.C, CtrlShift);

                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 2);
                // Index 0 is the fullscreen capture, started with /invert_open_browser and
                // /fullscreen.
                Assert.Equal($"{Capture} /origin=ShortcutKey /invert_open_browser /fullscreen", TestEnvironment.Launched(station.AppDir)[0]);
            }
        }

        [Fact]
        public void StoredKeysRebindOnSettingUpdateAndNoneOrTemporaryDisableStopsThem()
        {
            using (var station = new Station(ClientAppDetector.ExeFileNameStandard))
            {
                station.Start(LaunchMode.Normal);
                // These keys are stored after Start, so the manager takes them up only when the
                // update event is posted on the station's dispatcher.
                station.ShortcutKeyStore.StoreCaptureImageShortcutKey(new ShortcutKeyModel(ShortcutModifierKey.Alt, new ShortcutMainKey(Key.K)));
                // None plus Key.None leaves the GIF capture without a key.
                station.ShortcutKeyStore.StoreCaptureGifShortcutKey(new ShortcutKeyModel(ShortcutModifierKey.None, new ShortcutMainKey(Key.None)));
                station.Dispatcher.Invoke(() => station.EventBus.Post(new ShortcutSettingUpdatedEvent()));

                // After rebinding, neither Ctrl+Shift+C nor Ctrl+Shift+G is handled.
                Assert.False(station.ShortcutKeyManager.OnKeyPressed(Key.C, CtrlShift));
                Assert.False(station.ShortcutKeyManager.OnKeyPressed(Key.G, CtrlShift));
                try
                {
                    // TemporaryDisabled is static, so it is reset in finally to keep it from
                    // spilling into other tests; while it is set, the press still counts as
                    // handled but nothing is launched within 300 ms.
                    AppShortcutKeyManager.TemporaryDisabled = true;
                    Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.K, ModifierKeys.Alt));
                    Thread.Sleep(300);
                    Assert.Empty(TestEnvironment.Launched(station.AppDir));
                }
                finally
                {
                    AppShortcutKeyManager.TemporaryDisabled = false;
                }
                Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.K, ModifierKeys.Alt));
                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 1);
            }
        }

        [Fact]
        public void TrayMenuShowsStoredShortcutHintsAndNoneForADisabledKey()
        {
            using (var station = new Station())
            using (var tasktray = new Tasktray { ViewModel = station.AppViewModel })
            {
                tasktray.Init();
                // The GIF key is set to None after Init but before the menu is shown, and the
                // empty hint below shows that hints follow the store at show time.
                station.ShortcutKeyStore.StoreCaptureGifShortcutKey(new ShortcutKeyModel(ShortcutModifierKey.None, new ShortcutMainKey(Key.None)));
                // The menu sits in the private field "contextMenuStrip", so it is read through
                // reflection.
                var menu = (ContextMenuStrip)typeof(Tasktray).GetField("contextMenuStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tasktray);

                menu.Show(0, 0);

                ToolStripMenuItem Item(string text) => menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == text);
                Assert.Equal("Ctrl + Shift + C", Item(Resources.TasktrayCaptureImage).ShortcutKeyDisplayString);
                Assert.Equal("", Item(Resources.TasktrayCaptureGIF).ShortcutKeyDisplayString);
                Assert.Equal("Ctrl + Shift + R", Item(Resources.TasktrayCaptureInstantReplay).ShortcutKeyDisplayString);
                Assert.False(Item(Resources.TasktrayDisplayUploadStatus).Visible);
                menu.Close();

                TestEnvironment.WriteStandInProgram(station.AppDir, ClientAppDetector.ExeFileNameStandard);
                TestEnvironment.WriteStandInProgram(station.AppDir, "VelretraGif.exe");
                Item(Resources.TasktrayCaptureImage).PerformClick();
                Item(Resources.TasktrayCaptureInstantReplay).PerformClick();
                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 2);
                Assert.Equal(new[] { $"{Capture} /origin=TaskTray", "VelretraGif.exe /instant_replay /origin=TaskTray" }, TestEnvironment.Launched(station.AppDir).OrderBy(line => line));
            }
        }

        [Fact]
        public void ShortcutKeysKeptInTheOldFormAreMovedOnce()
        {
            // The old form keeps the key and its modifiers as two separate numbers under the
            // MireZo key.
            using (var oldKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Velretra\MireZo\ShortcutKey"))
            {
                oldKey.SetValue("CaptureImageKey", (int)Key.P);
                oldKey.SetValue("CaptureImageModifiers", (int)ModifierKeys.Alt);
            }
            using (var station = new Station(ClientAppDetector.ExeFileNameStandard))
            {
                station.Start(LaunchMode.Normal);

                // Start moves the image key into the new store, leaves the GIF key unset, and
                // deletes the old key, so there is nothing left to move again; Alt+P is then bound
                // and the default Ctrl+Shift+C is not.
                Assert.Equal("Alt + P", station.ShortcutKeyStore.LoadCaptureImageShortcutKey().ToString());
                Assert.Null(station.ShortcutKeyStore.LoadCaptureGifShortcutKey());
                Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Velretra\MireZo\ShortcutKey"));
                Assert.True(station.ShortcutKeyManager.OnKeyPressed(Key.P, ModifierKeys.Alt));
                Assert.False(station.ShortcutKeyManager.OnKeyPressed(Key.C, CtrlShift));
            }
        }

        [Theory]
        [InlineData("Title@@Body", "Title", "Body", true)]
        [InlineData("Title@Body", "Title", "Body", false)]
        [InlineData("no delimiter", "", "no delimiter", false)]
        public void BalloonModeShowsTheNoticeWithItsIcon(string argument, string title, string content, bool isTeams)
        {
            using (var station = new Station())
            {
                // "@@" splits the title from the body and selects the Teams icon, a single "@"
                // splits them with the standard icon, and text with no delimiter becomes the body
                // with an empty title.
                station.Start(LaunchMode.Balloon, argument);

                TestEnvironment.WaitUntil(() => station.Notifications.Notifications.Count == 1);
                var notification = station.Notifications.Notifications.Single();
                Assert.Equal(title, notification.Title);
                Assert.Equal(content, notification.Content);
                // The blank placeholder icons differ only in size.
                Assert.Equal((isTeams ? Resources.IconVelretraTeams : Resources.IconGyazowin).Size, notification.Icon.Size);
            }
        }
    }
}
