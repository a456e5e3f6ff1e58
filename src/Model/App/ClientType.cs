/*
 * What detection found; App uses None when neither executable exists.
 */
namespace Velretra.MireZo.Model.App
{
    public enum ClientType
    {
        None,
        Gyazowin,
        Teams,
        StandardAndTeams,
    }
}
