/*
 * Binds global hotkeys to capture actions. ApplyCurrentSetting reads each shortcut from the store,
 * falls back to a default when none is saved, and adds or removes it on the ShortcutKeyManager
 * under a fixed name; Start and Stop only switch that manager on and off. Each handler runs its
 * action through RunIfNotDisabled, which skips it while the static TemporaryDisabled flag or the
 * instance's busy flag is set. The busy flag is held only while a full-screen still capture is
 * awaited. The finish-replay key raises OnFinishInstantReplayWhenNotRunning instead, and only when
 * the GIF service's message window cannot be found.
 */
using System;
using System.Threading;
using Velretra.Base.Setting.Store;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Service;
using Velretra.Messaging;
using Velretra.ShortcutKey.Model;
using Velretra.ShortcutKey.Model.Settings;
using Velretra.ShortcutKey.UI;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using ShortcutKeyManager = Velretra.ShortcutKey.UI.ShortcutKeyManager;

namespace Velretra.MireZo.UI.App
{
    public class AppShortcutKeyManager
    {
        /// <summary>
        /// These names key the registrations in ShortcutKeyManager, so AddOrReplace and Remove
        /// under the same name act on the same binding.
        /// </summary>
        private static readonly string ShortcutNameCaptureImage = "CaptureImage";
        private static readonly string ShortcutNameCaptureImageInverse = "CaptureImageInverse";
        private static readonly string ShortcutNameCaptureGif = "CaptureGIF";
        private static readonly string ShortcutNameCaptureGifInverse = "CaptureGIFInverse";
        private static readonly string ShortcutNameCaptureFullscreen = "CaptureFullscreen";
        private static readonly string ShortcutNameCaptureFullscreenInverse = "CaptureFullscreenInverse";
        private static readonly string ShortcutNameCaptureFullscreenGif = "CaptureFullscreenGIF";
        private static readonly string ShortcutNameCaptureFullscreenGifInverse = "CaptureFullscreenGIFInverse";
        private static readonly string ShortcutNameCaptureByPrintScreen = "CaptureByPrintScreen";
        private static readonly string ShortcutNameFinishInstantReplay = "FinishInstantReplay";
        
        private readonly ISettingStore _settingStore;
        private readonly IShortcutKeyStore _shortcutKeyStore;
        private readonly IShellService _shellService;
        private readonly ShortcutKeyManager _shortcutKeyManager;
        private readonly IWindowMessageClient _windowMessageClient;
        private readonly bool _isInstallationTeams;

        /// <summary>
        /// Set while a full-screen capture is being awaited, so hotkey presses in that time are
        /// dropped.
        /// </summary>
        private bool _isDisabledTemporarily = false;
        /// <summary>
        /// Static and public, so code outside this class can suspend the hotkey actions of every
        /// instance; RunIfNotDisabled checks it alongside the instance flag.
        /// </summary>
        public static bool TemporaryDisabled = false;
        
        public event EventHandler OnFinishInstantReplayWhenNotRunning;
        
        public AppShortcutKeyManager(ISettingStore settingStore, IShortcutKeyStore shortcutKeyStore, IShellService shellService, ShortcutKeyManager shortcutKeyManager, Func<string, IWindowMessageClient> windowMessageClientFactory, bool isInstallationTeams)
        {
            _settingStore = settingStore;
            _shortcutKeyStore = shortcutKeyStore;
            _shellService = shellService;
            _shortcutKeyManager = shortcutKeyManager;
            // The client is bound to the GIF service's name and is used only to test whether that
            // service's window exists.
            _windowMessageClient = windowMessageClientFactory(MessagingConstants.ServiceNameForVelretraGif);
            _isInstallationTeams = isInstallationTeams;
        }

        public void Start()
        {
            _shortcutKeyManager.Start();
        }

        public void Stop()
        {
            _shortcutKeyManager.Stop();
        }

        /// <summary>
        /// Each step replaces or removes its binding by name, so calling this again updates the
        /// bindings without duplicating them.
        /// </summary>
        public void ApplyCurrentSetting()
        {
            ApplyCaptureImageSetting();
            ApplyCaptureGifSetting();
            ApplyCaptureFullscreenSetting();
            ApplyCaptureFullscreenGifSetting();
            ApplyPrintScreenSetting();
            ApplyFinishInstantReplaySetting();
        }

        private void ApplyCaptureImageSetting()
        {
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureImageShortcutKey() ?? DefaultShortcutKeys.CaptureImage, ShortcutNameCaptureImage, OnCaptureImageShortcut);
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureImageInverseShortcutKey() ?? DefaultShortcutKeys.CaptureImageInverse, ShortcutNameCaptureImageInverse, OnCaptureImageInverseShortcut);
        }

        private void ApplyCaptureGifSetting()
        {
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureGifShortcutKey() ?? DefaultShortcutKeys.CaptureGif, ShortcutNameCaptureGif, OnCaptureGifShortcut);
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureGifInverseShortcutKey() ?? DefaultShortcutKeys.CaptureGifInverse, ShortcutNameCaptureGifInverse, OnCaptureGifInverseShortcut);
        }

        private void ApplyCaptureFullscreenSetting()
        {
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureFullscreenShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreen, ShortcutNameCaptureFullscreen, OnCaptureFullscreenShortcut);
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureFullscreenInverseShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenInverse, ShortcutNameCaptureFullscreenInverse, OnCaptureFullscreenInverseShortcut);
        }

        private void ApplyCaptureFullscreenGifSetting()
        {
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureFullscreenGifShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenGif, ShortcutNameCaptureFullscreenGif, OnCaptureFullscreenGifShortcut);
            ApplyShortcutKey(_shortcutKeyStore.LoadCaptureFullscreenGifInverseShortcutKey() ?? DefaultShortcutKeys.CaptureFullscreenGifInverse, ShortcutNameCaptureFullscreenGifInverse, OnCaptureFullscreenGifInverseShortcut);
        }

        private void ApplyFinishInstantReplaySetting()
        {
            ApplyShortcutKey(_shortcutKeyStore.LoadFinishAutoRecordingShortcutKey() ?? DefaultShortcutKeys.DoneAutoRecording, ShortcutNameFinishInstantReplay, OnFinishInstantReplayShortcut);
        }

        /// <summary>
        /// A key set to none removes any earlier binding under this name rather than leaving the
        /// old key active; otherwise the stored key is bound with its modifiers converted to WPF
        /// ModifierKeys.
        /// </summary>
        private void ApplyShortcutKey(ShortcutKey.Model.ShortcutKey shortcutKey, string shortcutName, EventHandler<ShortcutKeyEventArgs> handler)
        {
            if (shortcutKey.Key.IsNoneKey)
            {
                _shortcutKeyManager.Remove(shortcutName);
                return;
            }

            _shortcutKeyManager.AddOrReplace(shortcutName, shortcutKey.Key.Key, shortcutKey.ModifierKey.ToModifierKeys(), handler);
        }

        private void ApplyPrintScreenSetting()
        {
            // A missing setting counts as off. When on, a bare Print Screen press uses the same
            // handler as the capture-image shortcut.
            var launchByPrintScreen = _settingStore.LoadLaunchByPrintScreen();
            if (launchByPrintScreen ?? false)
            {
                _shortcutKeyManager.AddOrReplace(ShortcutNameCaptureByPrintScreen, Key.Snapshot, ModifierKeys.None, OnCaptureImageShortcut);
            }
            else
            {
                _shortcutKeyManager.Remove(ShortcutNameCaptureByPrintScreen);
            }
        }

        /// <summary>
        /// Each capture handler marks the event handled even when RunIfNotDisabled skips the
        /// action.
        /// </summary>
        private void OnCaptureImageShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => _shellService.LaunchVelretra(LaunchOrigin.ShortcutKey));
            e.Handled = true;
        }

        private void OnCaptureImageInverseShortcut(object sender, ShortcutKeyEventArgs e)
        {
            // The extra true sits in the same position as the invertOpenBrowser argument that
            // CaptureFullscreenAsync passes to LaunchVelretra.
            RunIfNotDisabled(() => _shellService.LaunchVelretra(LaunchOrigin.ShortcutKey, true));
            e.Handled = true;
        }

        private void OnCaptureGifShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => _shellService.LaunchVelretraGif(LaunchOrigin.ShortcutKey));
            e.Handled = true;
        }

        private void OnCaptureGifInverseShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => _shellService.LaunchVelretraGif(LaunchOrigin.ShortcutKey, true));
            e.Handled = true;
        }

        private void OnCaptureFullscreenShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => CaptureFullscreenAsync(LaunchOrigin.ShortcutKey, false));
            e.Handled = true;
        }

        private void OnCaptureFullscreenInverseShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => CaptureFullscreenAsync(LaunchOrigin.ShortcutKey, true));
            e.Handled = true;
        }

        private void OnCaptureFullscreenGifShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => _shellService.LaunchVelretraGif(LaunchOrigin.ShortcutKey, false, true));
            e.Handled = true;
        }

        private void OnCaptureFullscreenGifInverseShortcut(object sender, ShortcutKeyEventArgs e)
        {
            RunIfNotDisabled(() => _shellService.LaunchVelretraGif(LaunchOrigin.ShortcutKey, true, true));
            e.Handled = true;
        }

        /// <summary>
        /// While the GIF service's window exists, this handler does nothing. Without it, the event
        /// fires, still subject to both disabled flags.
        /// </summary>
        private void OnFinishInstantReplayShortcut(object sender, ShortcutKeyEventArgs e)
        {
            if (!_windowMessageClient.DoesWindowMessageServiceExist())
            {
                RunIfNotDisabled(() => OnFinishInstantReplayWhenNotRunning?.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Both flags are read on every call, and either one set skips the action without any
        /// feedback.
        /// </summary>
        private void RunIfNotDisabled(Action action)
        {
            if (_isDisabledTemporarily)
            {
                return;
            }
            if (TemporaryDisabled)
            {
                return;
            }
            action();
        }

        /// <summary>
        /// Declared async void so a key handler can start it without waiting. The busy flag is set
        /// before the await, so further hotkey actions are blocked until the launch ends or is
        /// cancelled through the 3-second token. A cancellation is swallowed, and the finally block
        /// clears the flag in every case.
        /// </summary>
        private async void CaptureFullscreenAsync(LaunchOrigin launchOrigin, bool invertOpenBrowser)
        {
            try
            {
                _isDisabledTemporarily = true;
                using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
                {
                    await _shellService.LaunchVelretra(launchOrigin, invertOpenBrowser, true, tokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _isDisabledTemporarily = false;
            }
        }
    }
}
