/*
 * Builds the application's object graph once at startup and starts it. App_OnStartup parses the
 * command line, detects the installed clients, creates the stores, clients and services, and
 * passes them all to AppViewModel. It gives that view model to the tray, wires the upload and
 * replay-notification views to its events, and only then calls Start with the launch option.
 * Unhandled dispatcher exceptions go to the shared error service, and exit disposes the tray.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Velretra.Analytics;
using Velretra.Base;
using Velretra.Base.Setting.Store;
using Velretra.Data.Api;
using Velretra.Error;
using Velretra.Error.UI;
using Velretra.Messaging;
using Velretra.MireZo.Analytics;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Event;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.Model.Upload;
using Velretra.MireZo.UI.App;
using Velretra.MireZo.UI.App.ProcessWatch;
using Velretra.MireZo.UI.Settings;
using Velretra.MireZo.UI.Upload;
using Velretra.ShortcutKey.Model.Settings;
using Velretra.ShortcutKey.UI;
using WinForms = System.Windows.Forms;

namespace Velretra.MireZo
{
    /// <summary>
    /// The start: creates the real classes once, joins the views to the view models, and hands the
    /// parsed command line to AppViewModel. The app ends only through AppViewModel's shutdown.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created as a field initializer, so it already exists if
        /// App_OnDispatcherUnhandledException runs before or during startup. AppViewModel receives
        /// the same instance.
        /// </summary>
        private readonly IErrorService _errorService = new ErrorService();
        /// <summary>
        /// Kept in a field so App_OnExit can dispose it. It stays null if the app exits before
        /// startup has created it, which is why App_OnExit uses ?.
        /// </summary>
        private Tasktray _tasktray;
        /// <summary>
        /// Holds the one open upload status window, or null when none is open. The window's Closed
        /// handler resets it to null.
        /// </summary>
        private UploadStatusWindow _uploadStatusWindow;

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            var launchOption = new CommandLineParser().Parse(e.Args);
            var pathProvider = new PathProvider();
            var clientAppDetector = new ClientAppDetector(pathProvider);
            // Detect returns null when neither executable is found. In that case a ClientInfo of
            // ClientType.None is used, whose IsTeamsInstalled is false, so the services below take
            // the standard paths.
            var clientInfo = clientAppDetector.Detect() ?? new ClientInfo { Type = ClientType.None };
            // True for both Teams and StandardAndTeams. The same flag goes to the shell service,
            // the registrar, the shortcut-key manager and the notification decider.
            var isTeams = clientInfo.IsTeamsInstalled;
            var settingStore = new SettingStore();
            var shortcutKeyStore = new ShortcutKeyStore();
            Func<string, IWindowMessageClient> windowMessageClientFactory = serviceName => new WindowMessageClient(serviceName);
            var apiClient = new ApiClient();
            var eventBus = new EventBus();
            // The tray is built before ShellService because it is passed in as the shell service's
            // notification sink for balloon messages.
            _tasktray = new Tasktray();
            var shellService = new ShellService(pathProvider, _tasktray, isTeams);
            var appRegistrar = new AppRegistrar(new ContextMenuService(), new StartupService(), pathProvider, isTeams);
            // Navigator gets a factory instead of an instance, so a settings view model is built
            // only when a settings window is actually created.
            var navigator = new Navigator(() => new SettingsEditWindowViewModel(settingStore, shortcutKeyStore, clientAppDetector, appRegistrar, eventBus, windowMessageClientFactory));

            var viewModel = new AppViewModel(
                navigator,
                new AppShortcutKeyManager(settingStore, shortcutKeyStore, shellService, new ShortcutKeyManager(), windowMessageClientFactory, isTeams),
                appRegistrar,
                settingStore,
                shellService,
                new WindowMessageServiceFactory(),
                windowMessageClientFactory,
                _errorService,
                new ErrorDisplayer(),
                eventBus,
                new UploaderViewModel(new Uploader(apiClient), shellService, settingStore),
                new OldShortcutKeyDataMigrater(shortcutKeyStore),
                new GameProcessDetector(pathProvider, TimeSpan.FromSeconds(5)),
                new NotificationDisplayDecider(apiClient, settingStore, new TimeProvider(), isTeams),
                shortcutKeyStore,
                new GyazowinAnalyticsSender(new AnalyticsService()),
                clientInfo);
            // The tray needs its view model before Init.
            _tasktray.ViewModel = viewModel;
            _tasktray.Init();
            // Handlers are attached before Start, so events that Start raises already reach the
            // windows and balloons.
            JoinUploadViews(viewModel.UploaderViewModel);
            JoinReplayNotifications(viewModel, shellService);
            viewModel.Start(launchOption);
        }

        private void JoinUploadViews(UploaderViewModel uploaderViewModel)
        {
            // One shared state serves every upload status window created over time, so a reopened
            // window shows the same status and sends its requests back to the same view model.
            var sharedState = new UploadStatusSharedState(uploaderViewModel.UploadStatus);
            sharedState.OnCloseUploadStatusRequested += (_, __) => uploaderViewModel.OnCloseUploadStatusRequested();
            sharedState.OnCancelCurrentFileRequested += (_, __) => uploaderViewModel.OnCancelCurrentFileRequested();
            uploaderViewModel.IsUploadStatusWindowVisible.Subscribe(isVisible =>
            {
                sharedState.IsUploadStatusVisible = isVisible;
                if (!isVisible)
                {
                    // Closing raises Closed, which resets the field to null. A false value while
                    // no window is open does nothing.
                    _uploadStatusWindow?.Close();
                    return;
                }
                // A true value while a window is already open neither opens a second window nor
                // reshows the first.
                if (_uploadStatusWindow == null)
                {
                    _uploadStatusWindow = new UploadStatusWindow(sharedState);
                    // The field is also reset when the user closes the window, so the next true
                    // value creates a fresh window.
                    _uploadStatusWindow.Closed += (_, __) => _uploadStatusWindow = null;
                    _uploadStatusWindow.Show();
                }
            });

            uploaderViewModel.DisplayUploadErrorEvent += (_, message) =>
            {
                // Only Retry triggers a retry. Cancel, or dismissing the box any other way,
                // reports a cancel.
                if (WinForms.MessageBox.Show(message, "Velretra", WinForms.MessageBoxButtons.RetryCancel, WinForms.MessageBoxIcon.Error) == WinForms.DialogResult.Retry)
                {
                    uploaderViewModel.OnUploadErrorRetryClick();
                }
                else
                {
                    uploaderViewModel.OnUploadErrorCancelClick();
                }
            };
        }

        private static void JoinReplayNotifications(AppViewModel viewModel, IShellService shellService)
        {
            // One handler serves both start events. Each event opens a new notification window
            // whose two buttons call back into the view model.
            EventHandler<AppViewModel.MessageEventArgs> showStartNotification = (_, e) =>
                new ReplayNotificationWindow(e.Message, viewModel.OnStartVelretraReplayNotificationLaunchClick, viewModel.OnStartVelretraReplayNotificationOptionClick).Show();
            viewModel.StartVelretraReplayNotificationEvent += showStartNotification;
            viewModel.StartVelretraReplayNotificationViaShortcutKeyPressedEvent += showStartNotification;
            // The event carries its own IsTeams flag, which chooses the balloon icon instead of
            // the shell service's default.
            viewModel.VelretraReplayShortcutKeyNotificationEvent += (_, e) => shellService.SendBalloonMessage("Velretra", e.Message, e.IsTeams);
        }

        /// <summary>
        /// AppViewModel shows the reported error and ends the one-shot modes.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception as handled keeps the dispatcher running instead of ending the
            // process.
            e.Handled = true;
            _errorService.ReportError(e.Exception, null);
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            _tasktray?.Dispose();
        }
    }
}
