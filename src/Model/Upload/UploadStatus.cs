/*
 * Immutable snapshots that Uploader publishes, with a new object for every change. A snapshot
 * holds the queue state and, for the current file, the bytes sent.
 */
namespace Velretra.MireZo.Model.Upload
{
    /// <summary>
    /// WaitingCount leaves out the current item; CurrentUploadableUploadStatus is null when idle.
    /// </summary>
    public class UploadStatus
    {
        public bool IsUploading { get; }
        /// <summary>
        /// Example: three files enqueued while idle. The first is taken at once with 0 waiting, and
        /// the next two enqueues republish with 1 and then 2 waiting.
        /// </summary>
        public int WaitingCount { get; }
        public UploadableUploadStatus CurrentUploadableUploadStatus { get; }

        public UploadStatus(bool isUploading, int waitingCount, UploadableUploadStatus currentUploadableUploadStatus)
        {
            IsUploading = isUploading;
            WaitingCount = waitingCount;
            CurrentUploadableUploadStatus = currentUploadableUploadStatus;
        }
    }

    public class UploadableUploadStatus
    {
        public IUploadable Uploadable { get; }
        public UploadProgress Progress { get; }

        public UploadableUploadStatus(IUploadable uploadable, UploadProgress progress)
        {
            Uploadable = uploadable;
            Progress = progress;
        }
    }
}
