/*
 * What Uploader.OnUploadError reports: the item that failed and the exception that stopped it.
 */
using System;

namespace Velretra.MireZo.Model.Upload
{
    public class UploadError
    {
        public IUploadable Uploadable { get; }
        public Exception Exception { get; }

        public UploadError(IUploadable uploadable, Exception exception)
        {
            Uploadable = uploadable;
            Exception = exception;
        }
    }
}
