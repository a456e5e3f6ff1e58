/*
 * Backs the settings window by holding every editable setting and shortcut key in a reactive
 * property the view binds to. The constructor detects the installed client variant with
 * SetupForAppVariant, then fills the properties from the setting and shortcut key stores with
 * LoadSettings; a null from a store means nothing is saved yet, and a default is used instead. OK
 * writes everything back with SaveSettings, updates context menu and startup registration, posts
 * change events, and then closes through the callback. Cancel closes without storing anything.
 * SetCallback has to be called before either button handler runs, because both call _callback.
 */
using Velretra.MireZo.Model.App;
using Velretra.Base.Setting;
using Velretra.Base.Setting.Store;
using Velretra.MireZo.Model.Event;
using Velretra.Messaging;
using Velretra.ShortcutKey.Model.Settings;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Velretra.MireZo.UI.App;
using Velretra.ShortcutKey.Model;

namespace Velretra.MireZo.UI.Settings {
    /// <summary>
    /// Created with its stores and a factory for window message clients; one instance serves one
    /// open settings window.
    /// </summary>
    public sealed class SettingsEditWindowViewModel : IDisposable {
        /// <summary>
        /// AppName, AppVersion and IconForInstalledType are set only when a client is detected, and
        /// stay empty otherwise.
        /// </summary>
        public ReactiveProperty<string> AppName { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> AppVersion { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<Icon> IconForInstalledType { get; } = new ReactiveProperty<Icon>();

        /// <summary>
        /// Starts on the first tab, and nothing in this class changes it afterwards.
        /// </summary>
        public ReactiveProperty<int> SelectedTabIndex { get; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Follows KeepInTaskTray through the subscription made in the constructor.
        /// </summary>
        public ReactiveProperty<bool> IsShortcutKeysEnabled { get; }

        /// <summary>
        /// Index 0 stands for ShortcutKeyAppVariant.Fix; any other index is saved as KeyAssignment.
        /// </summary>
        public ReactiveProperty<int> ShortcutKeyAppVariantSelectedIndex { get; }
        /// <summary>
        /// Set by SetupForAppVariant; when false, SaveSettings leaves the stored variant untouched.
        /// </summary>
        public ReactiveProperty<bool> ShortcutKeyAppVariantSettingIsAvailable { get; }

        /// <summary>
        /// Both header texts are derived from OpenBrowser, so they are read-only in effect.
        /// </summary>
        public ReactiveProperty<string> ShortcutKeyHeader { get; }
        public ReactiveProperty<string> ShortcutKeyInverseHeader { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutImage { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutImageInverse { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutGif { get; set; }

        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutGifInverse { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutFullscreen { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutFullscreenInverse { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutFullscreenGif { get; set; }

        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutFullscreenGifInverse { get; }
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> ShortcutFinishAutoRecording { get; }

        public ReactiveProperty<bool> KeepInTaskTray { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> LaunchByPrintScreen { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> OpenBrowser { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> PlaySound { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> AddToContextMenu { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> ReplayRecordSystemAudio { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> ReplayRecordMicAudio { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> DisplayGameStartNotification { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> DisplayReplayNotRunningNotification { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<int> ResizePixels { get; } = new ReactiveProperty<int>();
        /// <summary>
        /// Starts true, and is false only while SaveSettings runs.
        /// </summary>
        public ReactiveProperty<bool> IsOkButtonEnabled { get; } = new ReactiveProperty<bool>(true);

        public ReactiveCollection<MovieResolution> MovieResolutions { get; } = new ReactiveCollection<MovieResolution>();

        public ReactiveProperty<MovieResolution> SelectedMovieResolution { get; } = new ReactiveProperty<MovieResolution>();
        public ReactiveProperty<bool> GifRecordSystemAudio { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> GifRecordMicAudio { get; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Holds the two header properties derived from OpenBrowser; none of the other properties
        /// are added to it.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly ISettingStore _settingStore;
        private readonly IShortcutKeyStore _shortcutKeyStore;
        private readonly ClientAppDetector _clientAppDetector;
        private readonly AppRegistrar _appRegistrar;
        private readonly EventBus _eventBus;
        /// <summary>
        /// Client for the window message service of the separate gif process, created once from the
        /// injected factory.
        /// </summary>
        private readonly IWindowMessageClient _gifMessageClient;
        /// <summary>
        /// Stays null until SetCallback is called.
        /// </summary>
        private ICallback _callback;

        public interface ICallback {
            void Close();
        }

        public SettingsEditWindowViewModel(ISettingStore settingStore, IShortcutKeyStore shortcutKeyStore, ClientAppDetector clientAppDetector, AppRegistrar appRegistrar, EventBus eventBus, Func<string, IWindowMessageClient> windowMessageClientFactory) {
            _settingStore = settingStore;
            _shortcutKeyStore = shortcutKeyStore;
            _clientAppDetector = clientAppDetector;
            _appRegistrar = appRegistrar;
            _eventBus = eventBus;
            // Only the gif service name is requested here; no other message client is created.
            _gifMessageClient = windowMessageClientFactory(MessagingConstants.ServiceNameForVelretraGif);

            ShortcutKeyAppVariantSelectedIndex = new ReactiveProperty<int>();
            ShortcutKeyAppVariantSettingIsAvailable = new ReactiveProperty<bool>();
            // The two headers always hold opposite texts: when OpenBrowser is true,
            // ShortcutKeyHeader gets the open-browser text and ShortcutKeyInverseHeader gets the
            // don't-open text, and the other way round when it is false.
            ShortcutKeyHeader = OpenBrowser.Select(x => x ? Properties.Resources.SettingsShortcutKeyHeaderOpenBrowser : Properties.Resources.SettingsShortcutKeyHeaderDontOpenBrowser)
                          .ToReactiveProperty()
                          .AddTo(_disposables);
            ShortcutKeyInverseHeader = OpenBrowser.Select(x => x ? Properties.Resources.SettingsShortcutKeyHeaderDontOpenBrowser : Properties.Resources.SettingsShortcutKeyHeaderOpenBrowser)
                          .ToReactiveProperty()
                          .AddTo(_disposables);

            ShortcutImage = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutImageInverse = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutGif = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutGifInverse = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutFullscreen = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutFullscreenInverse = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutFullscreenGif = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutFullscreenGifInverse = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();
            ShortcutFinishAutoRecording = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();

            // The choices come from MovieResolution.AvailableResolutions and are added once; the
            // list is never changed afterwards.
            MovieResolution.AvailableResolutions.ForEach(x => MovieResolutions.Add(x));
            // Created before LoadSettings, so the KeepInTaskTray value loaded below also flows
            // into this property.
            IsShortcutKeysEnabled = KeepInTaskTray.ToReactiveProperty();

            // Detection and loading write only into properties created above, so these two calls
            // must stay at the end of the constructor.
            SetupForAppVariant();
            LoadSettings();
        }

        public void SetCallback(ICallback callback) {
            _callback = callback;
        }

        /// <summary>
        /// Only releases the derived header properties held in _disposables.
        /// </summary>
        public void Dispose() {
            _disposables.Dispose();
        }

        /// <summary>
        /// Starts the save without awaiting it, so this method returns while the saving is still
        /// under way.
        /// </summary>
        public void OnOkClick() {
            HandleClickAsync();
        }

        /// <summary>
        /// OK is disabled for the whole save, which blocks a second click from starting another
        /// one. It is enabled again before the window closes.
        /// </summary>
        private async void HandleClickAsync() {
            IsOkButtonEnabled.Value = false;
            await SaveSettings();
            IsOkButtonEnabled.Value = true;
            _callback.Close();
        }

        /// <summary>
        /// Nothing is stored, so any edits made in the window are dropped with it.
        /// </summary>
        public void OnCancelClick() {
            _callback.Close();
        }

        /// <summary>
        /// Without a detected client, the name, version and icon stay empty and the variant choice
        /// is hidden. The two client types checked first also hide the choice. Any other detected
        /// type shows it.
        /// </summary>
        private void SetupForAppVariant() {
            var clientInfo = _clientAppDetector.Detect();
            if (clientInfo == null) {
                ShortcutKeyAppVariantSettingIsAvailable.Value = false;
                return;
            }

            AppVersion.Value = clientInfo.Version;
            if (clientInfo.Type == ClientType.Gyazowin) {
                AppName.Value = Properties.Resources.SettingsVelretraAppName;
                IconForInstalledType.Value = Properties.Resources.IconGyazowin;
                ShortcutKeyAppVariantSettingIsAvailable.Value = false;
            } else if (clientInfo.Type == ClientType.Teams) {
                AppName.Value = Properties.Resources.SettingsVelretraAppNameTeams;
                IconForInstalledType.Value = Properties.Resources.IconVelretraTeams;
                ShortcutKeyAppVariantSettingIsAvailable.Value = false;
            } else {
                AppName.Value = Properties.Resources.SettingsVelretraAppNameTeams;
                IconForInstalledType.Value = Properties.Resources.IconVelretraTeams;
                ShortcutKeyAppVariantSettingIsAvailable.Value = true;
            }
        }

        private void LoadSettings() {
            // A stored Fix variant loads as index 0; any other variant, including the default when
            // the store returns null, loads as index 1.
            var variant = _settingStore.LoadShortcutKeyAppVariant() ?? DefaultSetting.ShortcutKeyAppVariant;
            ShortcutKeyAppVariantSelectedIndex.Value = variant == ShortcutKeyAppVariant.Fix ? 0 : 1;

            // Each key falls back to its entry in DefaultShortcutKeys when the store returns null.
            ShortcutImage.Value = _shortcutKeyStore.LoadCaptureImageShortcutKey() ?? DefaultShortcutKeys.CaptureImage;
            ShortcutImageInverse.Value = _shortcutKeyStore.LoadCaptureImageInverseShortcutKey() ?? DefaultShortcutKeys.CaptureImageInverse;
            ShortcutGif.Value = _shortcutKeyStore.LoadCaptureGifShortcutKey() ?? DefaultShortcutKeys.CaptureGif;
            ShortcutGifInverse.Value = _shortcutKeyStore.LoadCaptureGifInverseShortcutKey() ?? DefaultShortcutKeys.CaptureGifInverse;
            ShortcutFullscreen.Value = _shortcutKeyStore.LoadCaptureFullscreenShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreen;
            ShortcutFullscreenInverse.Value = _shortcutKeyStore.LoadCaptureFullscreenInverseShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenInverse;
            ShortcutFullscreenGif.Value = _shortcutKeyStore.LoadCaptureFullscreenGifShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenGif;
            ShortcutFullscreenGifInverse.Value = _shortcutKeyStore.LoadCaptureFullscreenGifInverseShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenGifInverse;
            ShortcutFinishAutoRecording.Value = _shortcutKeyStore.LoadFinishAutoRecordingShortcutKey() ?? DefaultShortcutKeys.DoneAutoRecording;


            // Defaults used when no value is stored: the tray, print screen, browser, sound and
            // notification flags are true, both audio flags of each kind are false, and the resize
            // limit is 1200 pixels.
            KeepInTaskTray.Value = _settingStore.LoadKeepInTaskTray() ?? true;
            LaunchByPrintScreen.Value = _settingStore.LoadLaunchByPrintScreen() ?? true;
            OpenBrowser.Value = _settingStore.LoadOpenBrowser() ?? true;
            PlaySound.Value = _settingStore.LoadPlaySound() ?? true;
            ResizePixels.Value = _settingStore.LoadResizeMaxSize() ?? 1200;
            ReplayRecordSystemAudio.Value = _settingStore.LoadReplayRecordSystemAudio() ?? false;
            ReplayRecordMicAudio.Value = _settingStore.LoadReplayRecordMicAudio() ?? false;
            DisplayGameStartNotification.Value = _settingStore.LoadDisplayGameStartNotification() ?? true;
            DisplayReplayNotRunningNotification.Value = _settingStore.LoadDisplayReplayNotRunningNotification() ?? true;
            SelectedMovieResolution.Value = _settingStore.LoadGifMovieResolution() ?? DefaultSetting.GifMaxMovieResolution;
            GifRecordSystemAudio.Value = _settingStore.LoadGifRecordSystemAudio() ?? false;
            GifRecordMicAudio.Value = _settingStore.LoadGifRecordMicAudio() ?? false;

            // Read from the actual registration state through AppRegistrar, not from the setting
            // store.
            AddToContextMenu.Value = _appRegistrar.IsRegisteredToContextMenu();
        }

        /// <summary>
        /// Stores everything first and only then applies side effects and sends notifications, so
        /// any listener reached by the events sees the new values.
        /// </summary>
        private async Task SaveSettings() {
            // When the choice is hidden, the stored variant is left unchanged; for example, index
            // 1 is saved as KeyAssignment only while ShortcutKeyAppVariantSettingIsAvailable is
            // true.
            if (ShortcutKeyAppVariantSettingIsAvailable.Value) {
                var variant = ShortcutKeyAppVariantSelectedIndex.Value == 0 ? ShortcutKeyAppVariant.Fix : ShortcutKeyAppVariant.KeyAssignment;
                _settingStore.StoreShortcutKeyAppVariant(variant);
            }

            _shortcutKeyStore.StoreCaptureImageShortcutKey(ShortcutImage.Value);
            _shortcutKeyStore.StoreCaptureImageInverseShortcutKey(ShortcutImageInverse.Value);
            _shortcutKeyStore.StoreCaptureGifShortcutKey(ShortcutGif.Value);
            _shortcutKeyStore.StoreCaptureGifInverseShortcutKey(ShortcutGifInverse.Value);
            _shortcutKeyStore.StoreCaptureFullscreenShortcutKey(ShortcutFullscreen.Value);
            _shortcutKeyStore.StoreCaptureFullscreenInverseShortcutKey(ShortcutFullscreenInverse.Value);
            _shortcutKeyStore.StoreCaptureFullscreenGifShortcutKey(ShortcutFullscreenGif.Value);
            _shortcutKeyStore.StoreCaptureFullscreenGifInverseShortcutKey(ShortcutFullscreenGifInverse.Value);
            _shortcutKeyStore.StoreFinishAutoRecordingShortcutKey(ShortcutFinishAutoRecording.Value);

            _settingStore.StoreKeepInTaskTray(KeepInTaskTray.Value);
            _settingStore.StoreLaunchByPrintScreen(LaunchByPrintScreen.Value);
            _settingStore.StoreOpenBrowser(OpenBrowser.Value);
            _settingStore.StorePlaySound(PlaySound.Value);
            _settingStore.StoreDisplayGameStartNotification(DisplayGameStartNotification.Value);
            _settingStore.StoreDisplayReplayNotRunningNotification(DisplayReplayNotRunningNotification.Value);
            _settingStore.StoreResizeMaxSize(ResizePixels.Value);
            _settingStore.StoreGifMovieResolution(SelectedMovieResolution.Value);
            _settingStore.StoreGifRecordSystemAudio(GifRecordSystemAudio.Value);
            _settingStore.StoreGifRecordMicAudio(GifRecordMicAudio.Value);
            _settingStore.StoreReplayRecordSystemAudio(ReplayRecordSystemAudio.Value);
            _settingStore.StoreReplayRecordMicAudio(ReplayRecordMicAudio.Value);

            // The context menu work runs on a worker thread and is awaited, so the UI stays
            // responsive while OK remains disabled until it finishes.
            if (AddToContextMenu.Value) {
                await Task.Run(() => {
                    _appRegistrar.RegisterToContextMenu();
                });
            } else {
                await Task.Run(() => {
                    _appRegistrar.UnregisterFromContextMenu();
                });
            }

            // KeepInTaskTray also decides whether the app is registered to run at startup.
            if (KeepInTaskTray.Value) {
                _appRegistrar.RegisterToStartupApps();
            } else {
                _appRegistrar.UnregisterFromStartupApps();
            }

            // Shortcut listeners are told about the change every time; an exit request follows
            // only when staying in the task tray is turned off.
            _eventBus.Post(new ShortcutSettingUpdatedEvent());
            if (!KeepInTaskTray.Value) {
                _eventBus.Post(new ExitStationRequestedEvent());
            }

            // The gif process is told about the new settings only when its message service is
            // found; otherwise no message is sent.
            if (_gifMessageClient.DoesWindowMessageServiceExist()) {
                _gifMessageClient.SendControlMessage(new ControlMessage(ControlMessageType.TreatSettingsChangedEvent));
                return;
            }
        }
    }
}
