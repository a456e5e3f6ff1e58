/*
 * Detected client type and file version; both Teams types count as installed.
 */
namespace Velretra.MireZo.Model.App
{
    public class ClientInfo
    {
        public ClientType Type { get; set; }
        public string Version { get; set; }
        public bool IsTeamsInstalled => Type == ClientType.Teams || Type == ClientType.StandardAndTeams;
    }
}
