using System.Threading;
using System.Threading.Tasks;
using Velretra.MireZo.Model.App;

namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// Shell 拡張サービス
    /// </summary>
    public interface IShellService
    {
        void OpenUrlInBrowser( string url );
        void SendBalloonMessage( string title, string content, bool? isTeams = null );
        Task SetClipboardText(string text);
        Task LaunchVelretra( LaunchOrigin launchOrigin, bool invertOpenBrowser = false, bool captureFullscreen = false, CancellationToken cancellationToken = default );
        Task LaunchVelretraGif( LaunchOrigin launchOrigin, bool invertOpenBrowser = false, bool captureFullscreen = false, CancellationToken cancellationToken = default );
        /// <summary>
        /// Unlike LaunchVelretra and LaunchVelretraGif, this returns void and takes no
        /// CancellationToken, so callers cannot await or cancel it.
        /// </summary>
        void LaunchInstantReplay( LaunchOrigin launchOrigin, bool isBackground = false );
    }
}
