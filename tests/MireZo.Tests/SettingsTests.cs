/*
 * Exercises the settings dialog's view model: which stored values and defaults it shows, what OK
 * stores, registers and announces, and that Cancel stores nothing. Open builds the view model from
 * the station's stores and services, attaches a Callback that records Close, and logs the
 * shortcut-updated and exit-requested events in the order they come. Results are read back through
 * new store objects and the registry, and the registry reset before each test makes a null load
 * mean that nothing was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Velretra.Base.Setting;
using Velretra.Base.Setting.Store;
using Velretra.Messaging;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Event;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.UI.Settings;
using Velretra.ShortcutKey.Model;
using Velretra.ShortcutKey.Model.Settings;
using Xunit;
using ShortcutKeyModel = Velretra.ShortcutKey.Model.ShortcutKey;

namespace Velretra.MireZo.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This callback stands in for the dialog window; its Close only sets a flag that the tests
        /// check.
        /// </summary>
        private class Callback : SettingsEditWindowViewModel.ICallback
        {
            public bool IsClosed { get; private set; }
            public void Close() => IsClosed = true;
        }

        public SettingsTests()
        {
            TestEnvironment.ResetRegistry();
        }

        private static (SettingsEditWindowViewModel ViewModel, Callback Callback, List<string> Events) Open(Station station)
        {
            var viewModel = new SettingsEditWindowViewModel(station.SettingStore, station.ShortcutKeyStore, station.ClientAppDetector, station.AppRegistrar, station.EventBus, station.WindowMessageClientFactory);
            var callback = new Callback();
            viewModel.SetCallback(callback);
            var events = new List<string>();
            // The subscriptions come after the view model is built, so only events raised later,
            // such as by OK, are logged, each as a short word in order.
            station.EventBus.AsObservable<ShortcutSettingUpdatedEvent>().Subscribe(_ => events.Add("shortcuts"));
            station.EventBus.AsObservable<ExitStationRequestedEvent>().Subscribe(_ => events.Add("exit"));
            return (viewModel, callback, events);
        }

        [Fact]
        public void TheDialogShowsStoredValuesAndDefaults()
        {
            // With only the standard client installed, the header is "Copy link only", the app
            // name is "Velretra" and no app-variant choice is offered.
            using (var station = new Station(ClientAppDetector.ExeFileNameStandard))
            {
                station.SettingStore.StoreResizeMaxSize(800);
                station.SettingStore.StoreOpenBrowser(false);
                station.ShortcutKeyStore.StoreCaptureGifShortcutKey(new ShortcutKeyModel(ShortcutModifierKey.Alt, new ShortcutMainKey(Key.D1)));

                var viewModel = Open(station).ViewModel;

                // The stored values come through (800, browser off, Alt + 1 for the GIF key with
                // Key.D1 shown as "1"), while keep-in-tray and shortcuts-enabled, which were never
                // stored, come up true.
                Assert.Equal(800, viewModel.ResizePixels.Value);
                Assert.False(viewModel.OpenBrowser.Value);
                Assert.Equal("Copy link only", viewModel.ShortcutKeyHeader.Value);
                Assert.True(viewModel.KeepInTaskTray.Value);
                Assert.True(viewModel.IsShortcutKeysEnabled.Value);
                // Same checks identity: the selection is the default resolution object itself.
                Assert.Same(DefaultSetting.GifMaxMovieResolution, viewModel.SelectedMovieResolution.Value);
                Assert.Equal("Alt + 1", viewModel.ShortcutGif.Value.ToUserFriendlyString());
                // The two keys are separate objects, so they are compared by their text.
                Assert.Equal(DefaultShortcutKeys.CaptureImage.ToString(), viewModel.ShortcutImage.Value.ToString());
                Assert.False(viewModel.AddToContextMenu.Value);
                Assert.Equal("Velretra", viewModel.AppName.Value);
                Assert.False(viewModel.ShortcutKeyAppVariantSettingIsAvailable.Value);
            }
        }

        [Fact]
        public void OkStoresEverythingRegistersAndTellsTheOthers()
        {
            // A service under the replay program's name receives the control message that OK sends
            // out.
            using (var gif = new WindowMessageServiceFactory().Create(MessagingConstants.ServiceNameForVelretraGif))
            using (var station = new Station(ClientAppDetector.ExeFileNameStandard, ClientAppDetector.ExeFileNameTeams))
            {
                var gifMessages = new List<ControlMessageType>();
                gif.ControlMessageReceived += (_, message) => gifMessages.Add(message.MessageType);
                var (viewModel, callback, events) = Open(station);
                // With both clients installed, the app-variant choice is offered.
                Assert.True(viewModel.ShortcutKeyAppVariantSettingIsAvailable.Value);

                viewModel.ResizePixels.Value = 640;
                viewModel.PlaySound.Value = false;
                viewModel.AddToContextMenu.Value = true;
                // Index 1 is stored as ShortcutKeyAppVariant.KeyAssignment, as the check below
                // shows.
                viewModel.ShortcutKeyAppVariantSelectedIndex.Value = 1;
                viewModel.SelectedMovieResolution.Value = MovieResolution.AvailableResolutions[0];
                viewModel.ShortcutFinishAutoRecording.Value = new ShortcutKeyModel(ShortcutModifierKey.Control, new ShortcutMainKey(Key.F9));
                viewModel.OnOkClick();

                // Closing and the message may both arrive later, so the test waits until both have
                // happened.
                TestEnvironment.WaitUntil(() => callback.IsClosed && gifMessages.Count == 1);
                // New store objects read the registry afresh, which proves the values were written
                // and not only held by the station's own store.
                var store = new SettingStore();
                Assert.Equal(640, store.LoadResizeMaxSize());
                Assert.False(store.LoadPlaySound());
                Assert.Equal(ShortcutKeyAppVariant.KeyAssignment, store.LoadShortcutKeyAppVariant());
                Assert.Same(MovieResolution.AvailableResolutions[0], store.LoadGifMovieResolution());
                Assert.Equal("Ctrl + F9", new ShortcutKeyStore().LoadFinishAutoRecordingShortcutKey().ToString());
                Assert.True(station.AppRegistrar.IsRegisteredToContextMenu());
                // Keep-in-tray was left at its default of true, and OK still adds the startup
                // entry.
                Assert.True(new StartupService().IsAppRegistered("Velretra", Path.Combine(station.AppDir, "MireZo.exe")));
                // OK raises exactly one shortcut update and, with keep-in-tray on, no exit
                // request.
                Assert.Equal(new[] { "shortcuts" }, events);
                Assert.Equal(ControlMessageType.TreatSettingsChangedEvent, gifMessages[0]);
            }
        }

        [Fact]
        public void TurningOffKeepInTrayExitsTheStationAndLeavesAHiddenVariantAlone()
        {
            // With only the Teams client installed, the variant choice is hidden, so the index set
            // below is not stored.
            using (var station = new Station(ClientAppDetector.ExeFileNameTeams))
            {
                // Both entries are registered first, so the dialog opens with the context menu on
                // and OK has to remove them.
                station.AppRegistrar.RegisterToStartupApps();
                station.AppRegistrar.RegisterToContextMenu();
                var (viewModel, callback, events) = Open(station);
                Assert.True(viewModel.AddToContextMenu.Value);

                viewModel.KeepInTaskTray.Value = false;
                viewModel.AddToContextMenu.Value = false;
                viewModel.ShortcutKeyAppVariantSelectedIndex.Value = 1;
                viewModel.OnOkClick();

                TestEnvironment.WaitUntil(() => callback.IsClosed);
                Assert.Null(new SettingStore().LoadShortcutKeyAppVariant());
                Assert.False(station.AppRegistrar.IsRegisteredToContextMenu());
                Assert.False(new StartupService().IsAppRegistered("Velretra", Path.Combine(station.AppDir, "MireZo.exe")));
                // The shortcut update comes before the exit request, and turning off keep-in-tray
                // also removes the startup entry.
                Assert.Equal(new[] { "shortcuts", "exit" }, events);
            }
        }

        [Fact]
        public void CancelClosesWithoutStoring()
        {
            using (var station = new Station())
            {
                var (viewModel, callback, _) = Open(station);
                viewModel.ResizePixels.Value = 10;

                // Cancel closes at once, so no wait is needed; the value of 10 never reaches the
                // registry, and the load gives null.
                viewModel.OnCancelClick();

                Assert.True(callback.IsClosed);
                Assert.Null(new SettingStore().LoadResizeMaxSize());
            }
        }
    }
}
