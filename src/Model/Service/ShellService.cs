/*
 * Starts the capture programs in this program's folder and exposes each run as a Task that ends on
 * process exit. It also opens URLs through the shell, sets clipboard text, and passes balloon
 * notices to the notification service. The isTeams flag given at construction picks which capture
 * executable runs and the default balloon icon. LaunchVelretra and LaunchVelretraGif both build
 * their switches through CaptureArguments and share StartAndWaitForExit. LaunchInstantReplay
 * builds its own switch list for the GIF program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velretra.Base;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Properties;

namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// Browser, clipboard, tray balloons, and the capture and GIF programs that stand in this
    /// program's folder.
    /// </summary>
    public class ShellService : IShellService
    {
        public const string ExeFileNameGif = "VelretraGif.exe";

        private readonly string _appDir;
        private readonly INotificationService _notificationService;
        private readonly bool _isTeams;

        public ShellService(IPathProvider pathProvider, INotificationService notificationService, bool isTeams)
        {
            _appDir = pathProvider.GetAssemblyContainingDirectory();
            _notificationService = notificationService;
            _isTeams = isTeams;
        }

        public void OpenUrlInBrowser(string url)
        {
            // Shell execution lets a URL open in the default handler. Process.Start can return
            // null here, and any returned handle is released at once without waiting.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
        }

        /// <summary>
        /// Without isTeams the icon follows the installed client.
        /// </summary>
        public void SendBalloonMessage(string title, string content, bool? isTeams = null)
        {
            // ?? binds tighter than ?:, so the icon comes from (isTeams ?? _isTeams). Example:
            // isTeams null and _isTeams true give the Teams icon.
            _notificationService.Notify(title, content, isTeams ?? _isTeams ? Resources.IconVelretraTeams : Resources.IconGyazowin);
        }

        /// <summary>
        /// Called on the UI thread, which the clipboard needs; Clipboard.SetText retries while
        /// another program holds the clipboard.
        /// </summary>
        public Task SetClipboardText(string text)
        {
            Clipboard.SetText(text);
            // The clipboard work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public Task LaunchVelretra(LaunchOrigin launchOrigin, bool invertOpenBrowser = false, bool captureFullscreen = false, CancellationToken cancellationToken = default)
        {
            var exeFileName = _isTeams ? ClientAppDetector.ExeFileNameTeams : ClientAppDetector.ExeFileNameStandard;
            return StartAndWaitForExit(exeFileName, CaptureArguments(launchOrigin, invertOpenBrowser, captureFullscreen), cancellationToken);
        }

        public Task LaunchVelretraGif(LaunchOrigin launchOrigin, bool invertOpenBrowser = false, bool captureFullscreen = false, CancellationToken cancellationToken = default)
        {
            return StartAndWaitForExit(ExeFileNameGif, CaptureArguments(launchOrigin, invertOpenBrowser, captureFullscreen), cancellationToken);
        }

        public void LaunchInstantReplay(LaunchOrigin launchOrigin, bool isBackground = false)
        {
            // Example: origin ShortcutKey with isBackground true gives "/instant_replay
            // /origin=ShortcutKey /background".
            var arguments = new List<string> { "/instant_replay", $"/origin={launchOrigin}" };
            if (isBackground)
            {
                arguments.Add("/background");
            }
            // The returned task is not kept, so this method returns once the program has started.
            // A start failure still throws here.
            StartAndWaitForExit(ExeFileNameGif, arguments, CancellationToken.None);
        }

        private static List<string> CaptureArguments(LaunchOrigin launchOrigin, bool invertOpenBrowser, bool captureFullscreen)
        {
            // An enum interpolates as its name. Example: TaskTray with invertOpenBrowser only
            // gives "/origin=TaskTray /invert_open_browser".
            var arguments = new List<string> { $"/origin={launchOrigin}" };
            if (invertOpenBrowser)
            {
                arguments.Add("/invert_open_browser");
            }
            if (captureFullscreen)
            {
                arguments.Add("/fullscreen");
            }
            return arguments;
        }

        /// <summary>
        /// The task ends when the started program exits, or is cancelled with the token.
        /// </summary>
        private Task StartAndWaitForExit(string exeFileName, List<string> arguments, CancellationToken cancellationToken)
        {
            // Completed either by the process exit or by the token, whichever comes first.
            var exited = new TaskCompletionSource<bool>();
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(Path.Combine(_appDir, exeFileName), string.Join(" ", arguments)) { UseShellExecute = false },
                EnableRaisingEvents = true,
            };
            process.Exited += (_, __) =>
            {
                // TrySetResult is used because cancellation may already have completed the task.
                // The later signal is then ignored.
                exited.TrySetResult(true);
                process.Dispose();
            };
            // The method is not async, so a failed start, such as a missing executable, throws to
            // the caller instead of faulting the task.
            process.Start();
            // Cancelling only ends the task; the started program keeps running. A token that is
            // already cancelled cancels the task at once.
            cancellationToken.Register(() => exited.TrySetCanceled());
            return exited.Task;
        }
    }
}
