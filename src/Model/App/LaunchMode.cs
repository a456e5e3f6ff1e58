/*
 * Startup modes chosen by command-line parsing, carried in LaunchOption.LaunchMode.
 */
namespace Velretra.MireZo.Model.App
{
    public enum LaunchMode
    {
        Normal,
        Balloon,
        Option,
        StartResident,
        ContextMenuOn,
        ContextMenuOff,
        UploadFile,
        UploadFileTeams,
    }
}
