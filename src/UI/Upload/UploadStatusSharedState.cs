/*
 * Connects the upload status window to its owner. It carries the status stream the window displays
 * and a visibility flag that the window reads on closing, and it raises events for the window's
 * requests to close the status display or cancel the current file.
 */
using System;
using Velretra.MireZo.Model.Upload;

namespace Velretra.MireZo.UI.Upload
{
    public class UploadStatusSharedState
    {
        public IObservable<UploadStatus> UploadStatus { get; }
        /// <summary>
        /// The window refuses a plain close while this is true and turns the close into
        /// RequestCloseUploadStatus.
        /// </summary>
        public bool IsUploadStatusVisible { get; set; }

        public event EventHandler OnCloseUploadStatusRequested;
        public event EventHandler OnCancelCurrentFileRequested;

        public UploadStatusSharedState(IObservable<UploadStatus> uploadStatus)
        {
            IsUploadStatusVisible = false;

            UploadStatus = uploadStatus;
        }

        public void RequestCloseUploadStatus()
        {
            // With no subscriber attached, the request has no effect.
            OnCloseUploadStatusRequested?.Invoke(this, EventArgs.Empty);
        }

        public void RequestCancelCurrentFile()
        {
            OnCancelCurrentFileRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
