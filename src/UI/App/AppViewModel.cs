/*
 * Decides at start-up what this process does according to its LaunchOption, and then drives the
 * process's lifetime. When an instance already hosts the window message service under
 * ServiceNameForMireZo, upload and settings requests are forwarded to it as control messages and
 * this process exits. Otherwise the process either stays resident, or stays only until its uploads
 * finish. A resident process shows the tray icon, runs shortcut keys and game detection, and
 * receives control messages from later launches. The view binds to the reactive properties and the
 * three notification events and calls the public On… handlers. Start must be called once after
 * construction, and every exit path goes through ShutdownApp.
 */
using Velretra.Base;
using Velretra.Base.Setting;
using Velretra.Base.Setting.Store;
using Velretra.Data.Api;
using Velretra.Error;
using Velretra.Error.UI;
using Velretra.MireZo.Analytics;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Event;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.Properties;
using Velretra.MireZo.UI.App.ProcessWatch;
using Velretra.MireZo.UI.Settings;
using Velretra.MireZo.UI.Upload;
using Velretra.Messaging;
using Velretra.ShortcutKey.Model;
using Velretra.ShortcutKey.Model.Settings;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Velretra.MireZo.UI.App
{
    public class AppViewModel : IDisposable
    {
        public ReactiveProperty<string> NotifyIconTitle { get; } = new ReactiveProperty<string>();
        /// <summary>
        /// DistinctUntilChanged stops repeated assignments of true from notifying again, and
        /// RaiseLatestValueOnSubscribe lets a view that binds late still receive the current
        /// visibility.
        /// </summary>
        public ReactiveProperty<bool> IsNotifyIconVisible { get; } = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        /// <summary>
        /// Set once in the constructor from GetIconForCurrentEnvironment and not changed anywhere
        /// in this class.
        /// </summary>
        public ReactiveProperty<Icon> IconForNotifyIcon { get; } = new ReactiveProperty<Icon>();

        private readonly Navigator _navigator;
        private readonly AppShortcutKeyManager _shortcutManager;
        private readonly AppRegistrar _appRegistrar;
        private readonly ISettingStore _settingStore;
        private readonly IShellService _shellService;
        private readonly IWindowMessageServiceFactory _windowMessageServiceFactory;
        /// <summary>
        /// Created under this app's own service name, so DoesWindowMessageServiceExist on it tells
        /// whether another instance is already resident.
        /// </summary>
        private readonly IWindowMessageClient _windowMessageClient;
        /// <summary>
        /// Created under the replay app's service name and used only to check whether that app is
        /// running when a game is detected.
        /// </summary>
        private readonly IWindowMessageClient _windowMessageClientForReplay;
        private readonly EventBus _eventBus;
        private readonly UploaderViewModel _uploaderViewModel;
        private readonly OldShortcutKeyDataMigrater _oldShortcutKeyDataMigrater;
        private readonly GameProcessDetector _gameProcessDetector;
        private readonly NotificationDisplayDecider _notificationDisplayDecider;
        private readonly IShortcutKeyStore _shortcutKeyStore;
        private readonly ClientInfo _clientInfo;
        private readonly GyazowinAnalyticsSender _gyazowinAnalyticsSender;

        public UploaderViewModel UploaderViewModel => _uploaderViewModel;

        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// Each event is raised only when the UI has subscribed, and the matching setting or state
        /// allows it. Each one carries the text to show and the IsTeams variant that
        /// IsTeamsReplayLaunched picks.
        /// </summary>
        public event EventHandler<MessageEventArgs> StartVelretraReplayNotificationEvent;
        public event EventHandler<MessageEventArgs> StartVelretraReplayNotificationViaShortcutKeyPressedEvent;
        public event EventHandler<MessageEventArgs> VelretraReplayShortcutKeyNotificationEvent;

        public class MessageEventArgs : EventArgs
        {
            public string Message { get; set; }
            public bool IsTeams { get; set; }
        }

        /// <summary>
        /// Stays null until Start runs, and the error handler relies on that to tell an error
        /// raised before start-up from one raised later.
        /// </summary>
        private LaunchOption _launchOption;
        /// <summary>
        /// Stays null in the one-shot modes. RunInBackground or RunUntilAllFilesUploaded creates
        /// it, and Dispose clears it again.
        /// </summary>
        private IWindowMessageService _windowMessageService;

        public AppViewModel(
            Navigator navigator,
            AppShortcutKeyManager shortcutManager,
            AppRegistrar appRegistrar,
            ISettingStore settingStore,
            IShellService shellService,
            IWindowMessageServiceFactory windowMessageServiceFactory,
            Func<string, IWindowMessageClient> windowMessageClientFactory,
            IErrorService errorService,
            ErrorDisplayer errorDisplayer,
            EventBus eventBus,
            UploaderViewModel uploaderViewModel,
            OldShortcutKeyDataMigrater oldShortcutKeyDataMigrater,
            GameProcessDetector gameProcessDetector,
            NotificationDisplayDecider notificationDisplayDecider,
            IShortcutKeyStore shortcutKeyStore,
            GyazowinAnalyticsSender gyazowinAnalyticsSender,
            ClientInfo clientInfo)
        {
            _navigator = navigator;
            _shortcutManager = shortcutManager;
            _appRegistrar = appRegistrar;
            _settingStore = settingStore;
            _shellService = shellService;
            _windowMessageServiceFactory = windowMessageServiceFactory;
            _windowMessageClient = windowMessageClientFactory.Invoke(MessagingConstants.ServiceNameForMireZo);
            _windowMessageClientForReplay = windowMessageClientFactory.Invoke(MessagingConstants.ServiceNameForVelretraGif);
            _eventBus = eventBus;
            _uploaderViewModel = uploaderViewModel;
            _oldShortcutKeyDataMigrater = oldShortcutKeyDataMigrater;
            _gameProcessDetector = gameProcessDetector;
            _notificationDisplayDecider = notificationDisplayDecider;
            _shortcutKeyStore = shortcutKeyStore;
            _clientInfo = clientInfo;
            _gyazowinAnalyticsSender = gyazowinAnalyticsSender;
            _disposables = new CompositeDisposable();
            // Hooked up before Start, so an error raised during start-up is already displayed and
            // can end the process.
            SubscribeErrorService(errorService, errorDisplayer);
            // The tooltip text depends only on whether IsTeamsInstalled was true at construction.
            NotifyIconTitle.Value = clientInfo.IsTeamsInstalled ? Resources.TasktrayToolTipTeams : Resources.TasktrayToolTipStandard;
            IconForNotifyIcon.Value = GetIconForCurrentEnvironment();
        }

        private void SubscribeErrorService(IErrorService errorService, ErrorDisplayer errorDisplayer)
        {
            // Each new error is displayed and then resolved at once, so whether the app exits is
            // decided only in the OnErrorResolved handler.
            errorService.OnNewError += (sender, args) =>
            {
                errorDisplayer.DisplayError(args.Exception, args.Message);
                errorService.ResolveCurrentError();
            };
            errorService.OnErrorResolved += (sender, args) =>
            {
                // A null launch option means Start has not run yet, so there is no mode that could
                // keep the process alive, and it exits.
                if (_launchOption == null)
                {
                    ShutdownApp();
                    return;
                }

                // Only the one-shot modes exit after an error. Normal, Option and StartResident
                // fall through the switch and keep running.
                switch (_launchOption.LaunchMode)
                {
                    // 「アプリケーションの起動」での起動
                    case LaunchMode.UploadFile:
                    case LaunchMode.UploadFileTeams:
                        ShutdownApp();
                        break;

                    // バルーン通知送信（自動アップロード用）
                    case LaunchMode.Balloon:
                        ShutdownApp();
                        break;
                }
            };
        }

        private Icon GetIconForCurrentEnvironment()
        {
            Version osVersion = Environment.OSVersion.Version;
            // On major version 10 and later the notification icon is used whatever the client is.
            // Only older systems choose between the two product icons.
            if (osVersion.Major >= 10)
            {
                return Resources.IconNotification;
            }

            if (_clientInfo.IsTeamsInstalled)
            {
                return Resources.IconVelretraTeams;
            }

            return Resources.IconGyazowin;
        }

        #region IDisposable Support

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes this idempotent, so ShutdownApp can be reached from several handlers
        /// without stopping the shortcut manager or the detector twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _shortcutManager.Stop();
                    if (_windowMessageService != null)
                    {
                        _windowMessageService.Dispose();
                        _windowMessageService = null;
                    }

                    _gameProcessDetector.Dispose();
                }

                // The subscriptions collected in _disposables are released on both paths.
                _disposables.Dispose();

                disposedValue = true;
            }

        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support

        /// <summary>
        /// Stores the option before dispatching so that the error handler can see the mode. Each
        /// case either hands off and exits, or sets up the resident or upload-only lifetime.
        /// </summary>
        public void Start(LaunchOption launchOption)
        {
            this._launchOption = launchOption;

            switch (launchOption.LaunchMode)
            {
                case LaunchMode.Balloon:
                    HandleBalloonMode(launchOption.Arguments);
                    break;
                case LaunchMode.Option:
                    // A second launch with /option does not open a window itself. It asks the
                    // running instance to open the settings window (see the MireZoStart case
                    // below) and exits.
                    if (_windowMessageClient.DoesWindowMessageServiceExist())
                    {
                        _windowMessageClient.SendControlMessage(new ControlMessage(ControlMessageType.MireZoStart));
                        ShutdownApp();
                        break;
                    }
                    RunInBackground();
                    _navigator.NavigateToSettingsEditWindow(SettingsTabs.General);
                    break;
                case LaunchMode.StartResident:
                    HandleStartResident();
                    break;
                case LaunchMode.Normal:
                    RunInBackground();
                    break;
                case LaunchMode.ContextMenuOn:
                    _appRegistrar.RegisterToContextMenu();
                    ShutdownApp();
                    break;
                case LaunchMode.ContextMenuOff:
                    _appRegistrar.UnregisterFromContextMenu();
                    ShutdownApp();
                    break;
                case LaunchMode.UploadFile:
                    // Arguments[0] exists for both upload modes because CommandLineParser only
                    // creates them with a non-blank path.
                    HandleUploadFileLaunchMode(launchOption.Arguments[0], false);
                    break;
                case LaunchMode.UploadFileTeams:
                    HandleUploadFileLaunchMode(launchOption.Arguments[0], true);
                    break;
                default:
                    throw new ArgumentException($"Unsupported LaunchMode = {launchOption.LaunchMode}");
            }
        }

        private void HandleUploadFileLaunchMode(string filePath, bool isTeams)
        {
            // The same path is forwarded as UploadRequest or TeamsUploadRequest, so a running
            // instance uploads it with the same isTeams flag as a direct upload.
            if (_windowMessageClient.DoesWindowMessageServiceExist())
            {
                var controlMessageType = ControlMessageType.UploadRequest;
                if (isTeams)
                {
                    controlMessageType = ControlMessageType.TeamsUploadRequest;
                }

                _windowMessageClient.SendControlMessage(new ControlMessage(controlMessageType, filePath));
                ShutdownApp();
            }
            else
            {
                // No instance is running, so this process hosts the message service itself and can
                // take further upload requests before it shuts down.
                RunUntilAllFilesUploaded();
                OnUploadFileRequested(filePath, isTeams);
            }
        }

        private void HandleStartResident()
        {
            // When nothing is stored the default is true, and the value is written back so that
            // later reads find an explicit setting.
            var keepInTaskTray = _settingStore.LoadKeepInTaskTray() ?? true;
            _settingStore.StoreKeepInTaskTray(keepInTaskTray);

            // Keeping the app in the task tray also registers it as a startup app. When the
            // setting is off the launch ends without any UI.
            if (keepInTaskTray)
            {
                _appRegistrar.RegisterToStartupApps();
                RunInBackground();
            }
            else
            {
                ShutdownApp();
            }
        }

        private async void HandleBalloonMode(List<string> args)
        {
            IsNotifyIconVisible.Value = true;
            // 特にはこれといった理由はないが、NotifyIconを可視化させた直後だと半々の確率で
            // ショートカットキーメニューの表示が非表示になる。ひとまずこれで解消できたので、そのままにしておく
            await Task.Delay(TimeSpan.FromSeconds(1));

            // A balloon launch without text gives an empty argument list, so an empty string is
            // parsed and the fallback case is used.
            var balloonMessage = ParseBalloonMessage(args.FirstOrDefault() ?? "");

            _shellService.SendBalloonMessage(balloonMessage.Title, balloonMessage.Content, balloonMessage.IsTeams);
            // The balloon process never stays resident and exits three seconds after sending.
            SleepAndShutdownApp();
        }

        private BalloonMessage ParseBalloonMessage(string rawMessage)
        {
            foreach (var delimiter in new[] { "@@", "@" })
            {
                var messages = rawMessage.Split(new[] { delimiter }, StringSplitOptions.None);
                var isTeams = delimiter == "@@";
                if (messages.Length == 2)
                    return new BalloonMessage
                    {
                        Title = messages[0],
                        Content = messages[1],
                        IsTeams = isTeams
                    };
            }

            // Reached when neither delimiter gives exactly two parts, for example "a@b@c" or text
            // with no "@". The whole text becomes the content and the title is empty.
            return new BalloonMessage
            {
                Title = "",
                Content = rawMessage,
                IsTeams = false
            };
        }

        private struct BalloonMessage
        {
            public string Title;
            public string Content;
            public bool IsTeams;
        }

        /// <summary>
        /// Disposing first stops hooks and services before the WPF application begins to shut down.
        /// </summary>
        private void ShutdownApp()
        {
            Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The three-second wait gives the last balloon or upload result time to be seen before the
        /// process ends.
        /// </summary>
        private async void SleepAndShutdownApp()
        {
            await Task.Delay(TimeSpan.FromSeconds(3));
            ShutdownApp();
        }

        /// <summary>
        /// Sets up the resident lifetime. Old shortcut data is migrated before the current shortcut
        /// settings are first applied and before the manager starts.
        /// </summary>
        private void RunInBackground()
        {
            _oldShortcutKeyDataMigrater.MigrateIfNeeded();

            IsNotifyIconVisible.Value = true;
            _shortcutManager.ApplyCurrentSetting();

            // Registering the service under ServiceNameForMireZo is what later launches detect
            // through their own _windowMessageClient.
            _windowMessageService = _windowMessageServiceFactory.Create(MessagingConstants.ServiceNameForMireZo);
            _windowMessageService.ControlMessageReceived += WindowMessageService_ControlMessageReceived;

            _shortcutManager.OnFinishInstantReplayWhenNotRunning += ShortcutManager_OnFinishInstantReplayWhenNotRunning;

            // Each saved change to the shortcut settings reapplies them while the app is running.
            _eventBus.AsObservable<ShortcutSettingUpdatedEvent>()
                .Subscribe(_ => _shortcutManager.ApplyCurrentSetting())
                .AddTo(_disposables);

            // An exit request from elsewhere stops the shortcut manager and then ends the app.
            _eventBus.AsObservable<ExitStationRequestedEvent>()
                .Subscribe(_ =>
                {
                    _shortcutManager.Stop();
                    ShutdownApp();
                });
            _shortcutManager.Start();

            _gameProcessDetector.GameDetected += GameProcessDetector_OnGameDetected;
            _gameProcessDetector.Start();

            PrefetchDeviceInfoAfterDelay();
        }

        /// <summary>
        /// Fills the cached device result in NotificationDisplayDecider, and any failure is
        /// swallowed there.
        /// </summary>
        private async void PrefetchDeviceInfoAfterDelay()
        {
            // 起動直後にDeviceInfoを取ると、Proxyを使っているユーザーさんの際にProxyの設定がまだ完了していないらしく、
            // Internet Explorerの設定を使うと取得できないという事態が発生する様子。
            // 完全に原因をつきとめるのは難しいので、60秒遅延で取得することで対応しておく
            await Task.Delay(TimeSpan.FromSeconds(60));
            await _notificationDisplayDecider.PrefetchDeviceInfo();
        }

        private void ShortcutManager_OnFinishInstantReplayWhenNotRunning(object o, EventArgs eventArgs)
        {
            // The user setting "replay not running" can suppress this prompt. When nothing is
            // stored it is shown.
            if (!_notificationDisplayDecider.ShouldDisplayShortcutKeyPressedNotification())
            {
                return;
            }

            StartVelretraReplayNotificationViaShortcutKeyPressedEvent?.Invoke(this, new MessageEventArgs
            {
                Message = Resources.AppLaunchInstantReplayConfirmation,
                IsTeams = IsTeamsReplayLaunched()
            });
        }

        private void GameProcessDetector_OnGameDetected(object o, GameProcessDetector.GameProcessDetectedEventArgs gameProcessDetectedEventArgs)
        {
            // Marked as handled before any check, including when no notification is shown in the
            // end.
            gameProcessDetectedEventArgs.Handled = true;
            // If the replay app is already running, the user is only reminded of the key that
            // finishes auto recording. No key, or a disabled key, means nothing is shown, and the
            // start prompt is not used as a fallback.
            if (_windowMessageClientForReplay.DoesWindowMessageServiceExist())
            {
                var shortcutKey = _shortcutKeyStore.LoadFinishAutoRecordingShortcutKey();
                if (shortcutKey != null && !shortcutKey.IsDisabled)
                {
                    var message = string.Format(Resources.ReplayNotificationShortcutKeyInfo, shortcutKey);
                    VelretraReplayShortcutKeyNotificationEvent?.Invoke(this, new MessageEventArgs
                    {
                        Message = message,
                        IsTeams = IsTeamsReplayLaunched()
                    });
                    return;
                }
            }
            else if (_notificationDisplayDecider.ShouldDisplayStartVelretraReplayNotification())
            {
                // This prompt to start replay appears only when the replay app is not running and
                // the game-start notification setting is not off, which is the default.
                StartVelretraReplayNotificationEvent?.Invoke(this, new MessageEventArgs
                {
                    Message = Resources.ReplayNotificationStartConfirmation,
                    IsTeams = IsTeamsReplayLaunched()
                });
            }
        }

        /// <summary>
        /// ClientType decides when it is None (false) or Teams (true). For any other type the
        /// stored shortcut app variant, or the default variant, must equal Teams.
        /// </summary>
        private bool IsTeamsReplayLaunched()
        {
            if (_clientInfo.Type == ClientType.None)
            {
                return false;
            }

            if (_clientInfo.Type == ClientType.Teams)
            {
                return true;
            }

            return (_settingStore.LoadShortcutKeyAppVariant() ?? DefaultSetting.ShortcutKeyAppVariant) == ShortcutKeyAppVariant.Teams;
        }

        /// <summary>
        /// Handles the button on the start-replay notification and passes ReplayNotification as the
        /// origin.
        /// </summary>
        public void OnStartVelretraReplayNotificationLaunchClick()
        {
            _shellService.LaunchInstantReplay(LaunchOrigin.ReplayNotification, true);
        }

        public void OnStartVelretraReplayNotificationOptionClick()
        {
            _navigator.NavigateToSettingsEditWindow(SettingsTabs.PerApplicationSettings);
        }

        /// <summary>
        /// Upload-only lifetime: there are no shortcuts and no game detection, only the message
        /// service for forwarded uploads, and the process ends three seconds after all files are
        /// uploaded.
        /// </summary>
        private void RunUntilAllFilesUploaded()
        {
            IsNotifyIconVisible.Value = true;

            _windowMessageService = _windowMessageServiceFactory.Create(MessagingConstants.ServiceNameForMireZo);
            _windowMessageService.ControlMessageReceived += WindowMessageService_ControlMessageReceived;

            UploaderViewModel.OnAllFilesUploadedEvent += (_, __) => SleepAndShutdownApp();
        }

        public void OnTasktrayIconClick()
        {
            _shellService.LaunchVelretra(LaunchOrigin.TaskTray, false);
        }

        /// <summary>
        /// Does the same as a click on the tray icon itself.
        /// </summary>
        public void OnTasktrayCaptureImageClick()
        {
            _shellService.LaunchVelretra(LaunchOrigin.TaskTray, false);
        }

        public void OnTasktrayCaptureGifClick()
        {
            _shellService.LaunchVelretraGif(LaunchOrigin.TaskTray, false);
        }

        public void OnTasktrayCaptureInstantReplayClick()
        {
            _shellService.LaunchInstantReplay(LaunchOrigin.TaskTray, false);
        }

        public void OnTasktrayMyImagesClick()
        {
            _shellService.OpenUrlInBrowser("https://snapshare.example/history");
        }

        public void OnTasktraySettingsClick()
        {
            _navigator.NavigateToSettingsEditWindow(SettingsTabs.General);
        }

        public void OnTasktrayHelpClick()
        {
            // Only the exact culture name "ja-JP" selects the Japanese help page. Every other
            // culture, including a neutral "ja", gets the general page.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
            {
                _shellService.OpenUrlInBrowser("https://helpfeel.com/SnapShareJP/");
            }
            else
            {
                _shellService.OpenUrlInBrowser("https://helpfeel.com/SnapShare/");
            }
        }

        public void OnTasktrayExitClick()
        {
            ShutdownApp();
        }

        private void OnUploadFileRequested(string filePath, bool isTeams)
        {
            _uploaderViewModel.UploadFile(filePath, isTeams);
        }

        /// <summary>
        /// Control messages come from later launches of this app or from other programs that send
        /// to its service name. Message types not listed here are ignored.
        /// </summary>
        private void WindowMessageService_ControlMessageReceived(object sender, ControlMessage e)
        {
            switch (e.MessageType)
            {
                case ControlMessageType.StopStationService:
                    ShutdownApp();
                    break;

                // Sent by a second launch with /option and opens the General settings tab in this
                // instance.
                case ControlMessageType.MireZoStart:
                    _navigator.NavigateToSettingsEditWindow(SettingsTabs.General);
                    break;

                // For both upload types Data holds the file path, exactly as
                // HandleUploadFileLaunchMode forwarded it.
                case ControlMessageType.UploadRequest:
                    OnUploadFileRequested(e.Data, false);
                    break;

                case ControlMessageType.TeamsUploadRequest:
                    OnUploadFileRequested(e.Data, true);
                    break;

                case ControlMessageType.SendAnalyticsEvent:
                    _gyazowinAnalyticsSender.HandleEventMessage(e.Data);
                    break;
            }
        }
    }
}
