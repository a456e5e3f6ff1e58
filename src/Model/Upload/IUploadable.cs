namespace Velretra.MireZo.Model.Upload
{
    /// <summary>
    /// Something the Uploader can send; a file is the only kind so far.
    /// </summary>
    public interface IUploadable
    {
    }
}
