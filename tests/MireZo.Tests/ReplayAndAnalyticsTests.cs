/*
 * Checks the instant-replay notices that a starting game process or the replay shortcut raises,
 * the launch of the replay program from a notice, and the forwarding of analytics events that
 * arrive as control messages. Record turns the three notice events into prefixed strings in
 * arrival order, so a test can compare the whole sequence at once. RunGame keeps a process with a
 * listed game's name alive only while its callback runs. Whether replay is running is simulated by
 * opening a window-message service under the replay program's service name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Input;
using Velretra.Messaging;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Properties;
using Velretra.MireZo.UI.App;
using Velretra.ShortcutKey.Model;
using Xunit;
using ShortcutKeyModel = Velretra.ShortcutKey.Model.ShortcutKey;

namespace Velretra.MireZo.Tests
{
    public class ReplayAndAnalyticsTests
    {
        public ReplayAndAnalyticsTests()
        {
            TestEnvironment.ResetRegistry();
        }

        private static List<string> Record(Station station)
        {
            // The prefix records which of the three events fired; because the list keeps order,
            // comparing it whole checks which notices came and how many.
            var notices = new List<string>();
            station.AppViewModel.StartVelretraReplayNotificationEvent += (_, e) => notices.Add("start: " + e.Message);
            station.AppViewModel.StartVelretraReplayNotificationViaShortcutKeyPressedEvent += (_, e) => notices.Add("shortcut pressed: " + e.Message);
            station.AppViewModel.VelretraReplayShortcutKeyNotificationEvent += (_, e) => notices.Add("shortcut info: " + e.Message);
            return notices;
        }

        /// <summary>
        /// A harmless program started under a game's name from the shipped list.
        /// </summary>
        private static void RunGame(Station station, System.Action whileRunning)
        {
            var game = Path.Combine(station.AppDir, "GTA5.exe");
            // The copy is made once per folder, so a second RunGame in the same test reuses the
            // file.
            if (!File.Exists(game))
            {
                File.Copy("/bin/sleep", game);
            }
            using (var process = Process.Start(new ProcessStartInfo(game, "30") { UseShellExecute = false }))
            {
                // Kill runs in finally even when an assertion in the callback throws, and
                // WaitForExit makes sure the process is gone before the next RunGame starts a new
                // one.
                try { whileRunning(); } finally { process.Kill(); process.WaitForExit(); }
            }
        }

        [Fact]
        public void AStartingGameOffersInstantReplayOnceUnlessTurnedOff()
        {
            using (var station = new Station())
            {
                var notices = Record(station);
                station.Start(LaunchMode.Normal);

                RunGame(station, () =>
                {
                    // After the first notice, the extra 600 ms gives a duplicate notice for the
                    // same running game time to show up, which the exact comparison below would
                    // catch.
                    TestEnvironment.WaitUntil(() => notices.Count == 1);
                    Thread.Sleep(600);
                });
                Assert.Equal(new[] { "start: " + Resources.ReplayNotificationStartConfirmation }, notices);

                // With the game-start notice turned off, an 800 ms run raises nothing new, so the
                // list still holds only the first notice.
                station.SettingStore.StoreDisplayGameStartNotification(false);
                RunGame(station, () => Thread.Sleep(800));
                Assert.Single(notices);
            }
        }

        [Fact]
        public void AGameStartingWhileReplayRunsShowsTheFinishShortcut()
        {
            using (var replay = new WindowMessageServiceFactory().Create(MessagingConstants.ServiceNameForVelretraGif))
            using (var station = new Station())
            {
                var notices = Record(station);
                // Stored as Control plus F9, the key is shown in the notice as "Ctrl + F9".
                station.ShortcutKeyStore.StoreFinishAutoRecordingShortcutKey(new ShortcutKeyModel(ShortcutModifierKey.Control, new ShortcutMainKey(Key.F9)));
                station.Start(LaunchMode.Normal);

                // With replay already running, the only notice is the shortcut info; there is no
                // offer to start replay.
                RunGame(station, () => TestEnvironment.WaitUntil(() => notices.Count == 1));

                Assert.Equal("shortcut info: " + string.Format(Resources.ReplayNotificationShortcutKeyInfo, "Ctrl + F9"), notices[0]);
            }
        }

        [Fact]
        public void TheFinishReplayShortcutOffersReplayOnlyWhileReplayIsNotRunning()
        {
            using (var station = new Station())
            {
                var notices = Record(station);
                station.Start(LaunchMode.Normal);

                // Ctrl+Shift+R is the replay shortcut in this setup, the same one the tray menu
                // shows as its hint; with no replay service open, pressing it gives the offer
                // notice.
                station.ShortcutKeyManager.OnKeyPressed(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
                Assert.Equal(new[] { "shortcut pressed: " + Resources.AppLaunchInstantReplayConfirmation }, notices);

                using (new WindowMessageServiceFactory().Create(MessagingConstants.ServiceNameForVelretraGif))
                {
                    // While the replay service exists, the same press adds no notice; the count is
                    // checked after the service is closed and still shows one entry.
                    station.ShortcutKeyManager.OnKeyPressed(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
                }
                Assert.Single(notices);
            }
        }

        [Fact]
        public void LaunchFromTheNoticeStartsReplayInTheBackground()
        {
            using (var station = new Station())
            {
                TestEnvironment.WriteStandInProgram(station.AppDir, "VelretraGif.exe");

                // The notice's launch handler is called directly, without starting the station.
                station.AppViewModel.OnStartVelretraReplayNotificationLaunchClick();

                TestEnvironment.WaitUntil(() => TestEnvironment.Launched(station.AppDir).Length == 1);
                Assert.Equal("VelretraGif.exe /instant_replay /origin=ReplayNotification /background", TestEnvironment.Launched(station.AppDir)[0]);
            }
        }

        [Fact]
        public void RelayedAnalyticsEventsAreSent()
        {
            using (var station = new Station())
            {
                station.Start(LaunchMode.Normal);

                // The control message is sent to the station's own service name and carries the
                // event name as its payload; delivery does not happen at once, so the check waits
                // for it.
                new WindowMessageClient(MessagingConstants.ServiceNameForMireZo).SendControlMessage(new ControlMessage(ControlMessageType.SendAnalyticsEvent, "gif/recorded"));

                TestEnvironment.WaitUntil(() => station.AnalyticsService.SentEvents.Count == 1);
                Assert.Equal("gif/recorded", station.AnalyticsService.SentEvents[0]);
            }
        }
    }
}
