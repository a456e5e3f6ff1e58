using System.Diagnostics;
using System.IO;
using Velretra.Base;

namespace Velretra.MireZo.Model.App
{
    /// <summary>
    /// Tells which capture clients are installed: their executables stand in this program's folder.
    /// </summary>
    public class ClientAppDetector
    {
        public const string ExeFileNameStandard = "Gyazowin.exe";
        public const string ExeFileNameTeams = "VelretraTeams.exe";

        private readonly string _appDir;

        public ClientAppDetector(IPathProvider pathProvider)
        {
            _appDir = pathProvider.GetAssemblyContainingDirectory();
        }

        /// <summary>
        /// Null when no client is installed. With both installed, the version is the Teams one.
        /// </summary>
        public ClientInfo Detect()
        {
            var standardPath = Path.Combine(_appDir, ExeFileNameStandard);
            var teamsPath = Path.Combine(_appDir, ExeFileNameTeams);
            var hasStandard = File.Exists(standardPath);
            var hasTeams = File.Exists(teamsPath);
            if (!hasStandard && !hasTeams)
            {
                return null;
            }

            return new ClientInfo
            {
                Type = hasStandard && hasTeams ? ClientType.StandardAndTeams : hasTeams ? ClientType.Teams : ClientType.Gyazowin,
                Version = FileVersionInfo.GetVersionInfo(hasTeams ? teamsPath : standardPath).FileVersion,
            };
        }
    }
}
