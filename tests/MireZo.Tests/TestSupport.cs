/*
 * Wires the program's real services together for tests, inside fresh temp folders, on one STA
 * thread that plays the WPF dispatcher's part. Station builds the same object graph as the app and
 * creates the view model through TestDispatcher.Invoke. Tests later call into it the same way and
 * poll for results with TestEnvironment.WaitUntil. TestEnvironment also writes shell scripts named
 * after the client executables, which record each launch in launched.txt, and clears the program's
 * registry entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velretra.MireZo.Tests
{
    /// <summary>
    /// Stands in for the WPF dispatcher: one STA thread runs the posted work. What an async void
    /// handler throws is dropped, since AppViewModel's shutdown needs WPF, which Mono lacks.
    /// </summary>
    public sealed class TestDispatcher : SynchronizationContext
    {
        /// <summary>
        /// Work waiting for the dispatcher thread, drained in the order added; adding never blocks
        /// because the collection has no bound.
        /// </summary>
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public TestDispatcher()
        {
            var thread = new Thread(() =>
            {
                // The thread installs this context as its own, so work it runs sees TestDispatcher
                // as the current synchronization context.
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    // A throwing action is dropped so that one failure doesn't end the loop and
                    // stall every later Post and Invoke.
                    try { action(); } catch (Exception) { }
                }
            }) { IsBackground = true };
            // The apartment state must be set before Start; as a background thread it doesn't keep
            // the test process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Returns at once without waiting; any exception the callback throws is swallowed by the
        /// loop.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        /// <summary>
        /// Runs the action on the dispatcher thread, blocks until it ends and rethrows its
        /// exception to the caller. It must be called from another thread, since the blocked thread
        /// is the only one that could run the queued action.
        /// </summary>
        public void Invoke(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            _queue.Add(() =>
            {
                try { action(); done.SetResult(true); } catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }
    }

    public class FolderPathProvider : IPathProvider
    {
        private readonly string _directory;
        public FolderPathProvider(string directory) { _directory = directory; }
        public string GetAssemblyContainingDirectory() => _directory;
    }

    public class RecordingNotificationService : INotificationService
    {
        /// <summary>
        /// A thread-safe queue, so the polling test thread can read it while notices are being
        /// added.
        /// </summary>
        public ConcurrentQueue<(string Title, string Content, Icon Icon)> Notifications { get; } = new ConcurrentQueue<(string, string, Icon)>();
        public void Notify(string title, string content, Icon icon) => Notifications.Enqueue((title, content, icon));
    }

    public static class TestEnvironment
    {
        public static string NewFolder()
        {
            // Each call yields a new folder under the temp directory, named by a GUID written as
            // 32 hex digits with no hyphens, so stations never share files.
            var folder = Path.Combine(Path.GetTempPath(), "mirezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Clears what the program keeps in the registry (Mono keeps HKCU in a file).
        /// </summary>
        public static void ResetRegistry()
        {
            // Passing false keeps the call from throwing when the key is already gone.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Velretra", false);
            // A registrar built just to remove the context-menu and startup-app entries left by
            // earlier runs.
            var registrar = new AppRegistrar(new ContextMenuService(), new StartupService(), new FolderPathProvider(Path.GetTempPath()), false);
            registrar.UnregisterFromContextMenu();
            registrar.UnregisterFromStartupApps();
        }

        /// <summary>
        /// A stand-in for one of the other programs: a script that appends its arguments to
        /// launched.txt in its folder, then sleeps for the given seconds.
        /// </summary>
        public static void WriteStandInProgram(string folder, string exeFileName, int sleepSeconds = 0)
        {
            var path = Path.Combine(folder, exeFileName);
            // The script appends one line per run, the file name followed by the arguments, so
            // repeated launches pile up in order; launching "a.exe" with "x y" adds "a.exe x y".
            File.WriteAllText(path, $"#!/bin/sh\necho \"{exeFileName} $@\" >> \"{Path.Combine(folder, "launched.txt")}\"\nsleep {sleepSeconds}\n");
            // Waits for chmod so the script is executable before any caller can launch it.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
        }

        public static string[] Launched(string folder)
        {
            var path = Path.Combine(folder, "launched.txt");
            // No launch yet means no file, which is reported as an empty array rather than an
            // error.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMilliseconds = 5000)
        {
            var stopwatch = Stopwatch.StartNew();
            // Checks the condition first, then fails the test once the timeout has passed; with
            // the default 5000 ms and 20 ms pauses that is at most about 250 polls.
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < timeoutMilliseconds, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The real classes joined as App.xaml.cs joins them, in a folder of its own, with the tray's
    /// notices recorded instead of shown.
    /// </summary>
    public sealed class Station : IDisposable
    {
        /// <summary>
        /// Each station gets its own program and upload folders, so tests never see each other's
        /// files.
        /// </summary>
        public string AppDir { get; } = TestEnvironment.NewFolder();
        public string UploadDir { get; } = TestEnvironment.NewFolder();
        public TestDispatcher Dispatcher { get; } = new TestDispatcher();
        public RecordingNotificationService Notifications { get; } = new RecordingNotificationService();
        public SettingStore SettingStore { get; } = new SettingStore();
        public ShortcutKeyStore ShortcutKeyStore { get; } = new ShortcutKeyStore();
        public ShortcutKeyManager ShortcutKeyManager { get; } = new ShortcutKeyManager();
        public AnalyticsService AnalyticsService { get; } = new AnalyticsService();
        public EventBus EventBus { get; } = new EventBus();
        public Uploader Uploader { get; }
        public ShellService ShellService { get; }
        public AppRegistrar AppRegistrar { get; }
        public ClientAppDetector ClientAppDetector { get; }
        public Func<string, IWindowMessageClient> WindowMessageClientFactory { get; } = serviceName => new WindowMessageClient(serviceName);
        public AppViewModel AppViewModel { get; private set; }

        public Station(params string[] clientExeFileNames)
        {
            // Scripts are written before detection runs, so ClientAppDetector can find them in
            // AppDir.
            foreach (var exeFileName in clientExeFileNames)
            {
                TestEnvironment.WriteStandInProgram(AppDir, exeFileName);
            }
            // The game list is copied from the test output folder into AppDir, the folder the path
            // provider hands to GameProcessDetector.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GameProcessDetector.GameListFileName), Path.Combine(AppDir, GameProcessDetector.GameListFileName));
            var pathProvider = new FolderPathProvider(AppDir);
            ClientAppDetector = new ClientAppDetector(pathProvider);
            // When nothing is detected it falls back to ClientType.None; the Teams flag read here
            // goes to the shell service, the registrar, the shortcut manager and the notice
            // decider.
            var clientInfo = ClientAppDetector.Detect() ?? new ClientInfo { Type = ClientType.None };
            var isTeams = clientInfo.IsTeamsInstalled;
            // The API client gets UploadDir; the upload tests read the uploaded bytes back through
            // the file URLs it returns and count the files left there.
            var apiClient = new ApiClient(UploadDir);
            Uploader = new Uploader(apiClient);
            ShellService = new ShellService(pathProvider, Notifications, isTeams);
            AppRegistrar = new AppRegistrar(new ContextMenuService(), new StartupService(), pathProvider, isTeams);
            // Built on the dispatcher thread, the same thread that runs everything the tests later
            // invoke on it.
            Dispatcher.Invoke(() => AppViewModel = new AppViewModel(
                new Navigator(() => new SettingsEditWindowViewModel(SettingStore, ShortcutKeyStore, ClientAppDetector, AppRegistrar, EventBus, WindowMessageClientFactory)),
                new AppShortcutKeyManager(SettingStore, ShortcutKeyStore, ShellService, ShortcutKeyManager, WindowMessageClientFactory, isTeams),
                AppRegistrar,
                SettingStore,
                ShellService,
                new WindowMessageServiceFactory(),
                WindowMessageClientFactory,
                new ErrorService(),
                new ErrorDisplayer(),
                EventBus,
                new UploaderViewModel(Uploader, ShellService, SettingStore),
                new OldShortcutKeyDataMigrater(ShortcutKeyStore),
                new GameProcessDetector(pathProvider, TimeSpan.FromMilliseconds(200)),
                new NotificationDisplayDecider(apiClient, SettingStore, new TimeProvider(), isTeams),
                ShortcutKeyStore,
                new GyazowinAnalyticsSender(AnalyticsService),
                clientInfo));
        }

        public void Start(LaunchMode mode, params string[] arguments)
        {
            // The arguments are copied into a new List for the launch option; the call blocks
            // until Start returns on the dispatcher thread.
            Dispatcher.Invoke(() => AppViewModel.Start(new LaunchOption { LaunchMode = mode, Arguments = new List<string>(arguments) }));
        }

        public void Dispose()
        {
            // Disposed on the dispatcher thread, as it was built; Invoke rethrows anything Dispose
            // throws.
            Dispatcher.Invoke(AppViewModel.Dispose);
        }
    }
}
