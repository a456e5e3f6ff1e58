/*
 * Answers AppViewModel's questions about whether notifications may be shown, from stored settings
 * that default to true when absent, and keeps a device result fetched once through the API.
 * PrefetchDeviceInfo fills that cache without ever throwing to its caller.
 */
using Velretra.Base;
using Velretra.Base.Setting.Store;
using Velretra.Base.Utils;
using Velretra.Data.Api;
using System;
using System.Threading.Tasks;

namespace Velretra.MireZo.UI.App
{
    public class NotificationDisplayDecider
    {
        private readonly IApiClient _apiClient;
        private readonly ISettingStore _settingStore;
        private readonly ITimeProvider _timeProvider;
        private readonly bool _isTeams;
        /// <summary>
        /// Null until a fetch succeeds. A later failure leaves the previous result in place.
        /// </summary>
        private DeviceResult _prefetchedDeviceResult;


        public NotificationDisplayDecider(IApiClient apiClient, ISettingStore settingStore, ITimeProvider timeProvider, bool isTeams)
        {
            _apiClient = apiClient;
            _settingStore = settingStore;
            _timeProvider = timeProvider;
            _isTeams = isTeams;
        }


        /// <summary>
        /// Does nothing without a stored id. Otherwise the fetch runs through AutoProxyRetryer,
        /// which passes useIeProxyConfig to each API call it makes.
        /// </summary>
        public async Task PrefetchDeviceInfo()
        {
            var velretraId = _settingStore.LoadVelretraId("");
            if (string.IsNullOrWhiteSpace(velretraId))
            {
                return;
            }

            try
            {
                var autoProxyRetryer = new AutoProxyRetryer(_settingStore);
                var deviceResult = await autoProxyRetryer.InvokeAsync(
                    (useIeProxyConfig) => _apiClient.FetchDeviceInfo(velretraId, useIeProxyConfig));

                _prefetchedDeviceResult = deviceResult;
            }
            catch (Exception e)
            {
                // Every exception is written to the console and swallowed, so the delayed caller
                // in AppViewModel never sees a failure.
                Console.WriteLine(e);
            }
        }

        public bool ShouldDisplayStartVelretraReplayNotification()
        {
            // A missing setting counts as enabled, so the game-start prompt is shown until the
            // user turns it off.
            return _settingStore.LoadDisplayGameStartNotification() ?? true;
        }

        public bool ShouldDisplayShortcutKeyPressedNotification()
        {
            return _settingStore.LoadDisplayReplayNotRunningNotification() ?? true;
        }

        private async Task<DeviceResult> GetDeviceInfo(string velretraId)
        {
            if (_prefetchedDeviceResult != null)
            {
                return _prefetchedDeviceResult;
            }

            var autoProxyRetryer = new AutoProxyRetryer(_settingStore);
            var deviceResult = await autoProxyRetryer.InvokeAsync(
                (useIeProxyConfig) => _apiClient.FetchDeviceInfo(velretraId, useIeProxyConfig));

            _prefetchedDeviceResult = deviceResult;
            return deviceResult;

        }
    }
}
