/*
 * Runs a single-worker upload queue. EnqueueFile starts work only when no file is current, and
 * each finished or cancelled upload calls UploadNext for the next file. _current stays set while a
 * failure is pending, so new files only queue until RetryLastUpload re-sends the file or
 * CancelLastUpload skips it. Status goes out through a BehaviorSubject, so a new subscriber gets
 * the latest snapshot at once. When the queue empties, an idle status is published and then
 * OnAllFilesUploaded is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Threading;
using Velretra.Data.Api;

namespace Velretra.MireZo.Model.Upload
{
    /// <summary>
    /// Uploads queued files one at a time. A failure holds the queue until the failed file is
    /// retried or dropped.
    /// </summary>
    public class Uploader
    {
        public class UploadedEventArgs : EventArgs
        {
            public UploadResult Result { get; set; }
            public bool IsLastFile { get; set; }
        }

        public IObservable<UploadStatus> UploadStatus => _uploadStatus;

        public event EventHandler<UploadedEventArgs> OnUploaded;
        public event EventHandler<UploadError> OnUploadError;
        public event EventHandler OnAllFilesUploaded;

        private readonly IApiClient _apiClient;
        /// <summary>
        /// Starts with the idle snapshot: not uploading, nothing waiting, no current file.
        /// </summary>
        private readonly BehaviorSubject<UploadStatus> _uploadStatus = new BehaviorSubject<UploadStatus>(new UploadStatus(false, 0, null));
        private readonly Queue<FileUploadable> _waiting = new Queue<FileUploadable>();
        private FileUploadable _current;
        /// <summary>
        /// True from OnUploadError until a retry or a cancel; both of those methods do nothing
        /// while it is false.
        /// </summary>
        private bool _isFailed;
        private CancellationTokenSource _currentCancellation;

        public Uploader(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public void EnqueueFile(string filePath, bool isTeams)
        {
            lock (_waiting)
            {
                _waiting.Enqueue(new FileUploadable(filePath, isTeams));
                // While a file is current, whether uploading or failed, the new item only waits.
                // Republishing the current status updates WaitingCount.
                if (_current != null)
                {
                    PublishProgress(_uploadStatus.Value.CurrentUploadableUploadStatus);
                    return;
                }
            }
            // Nothing was current, so the new item is dequeued and started immediately.
            UploadNext();
        }

        public void RetryLastUpload()
        {
            if (_isFailed)
            {
                _isFailed = false;
                Upload(_current);
            }
        }

        public void CancelLastUpload()
        {
            if (_isFailed)
            {
                _isFailed = false;
                UploadNext();
            }
        }

        public void CancelCurrentUpload()
        {
            _currentCancellation?.Cancel();
        }

        private void UploadNext()
        {
            lock (_waiting)
            {
                // Null means the queue is empty, which leads to the idle status below.
                _current = _waiting.Count > 0 ? _waiting.Dequeue() : null;
            }
            if (_current == null)
            {
                _uploadStatus.OnNext(new UploadStatus(false, 0, null));
                OnAllFilesUploaded?.Invoke(this, EventArgs.Empty);
                return;
            }
            Upload(_current);
        }

        private async void Upload(FileUploadable uploadable)
        {
            // A new token source is created for each attempt, so CancelCurrentUpload affects only
            // the latest attempt.
            var cancellation = _currentCancellation = new CancellationTokenSource();
            try
            {
                UploadResult result;
                using (var stream = File.OpenRead(uploadable.FilePath))
                {
                    var max = stream.Length;
                    // Reports 0 of the file length before any bytes are sent.
                    PublishProgress(new UploadableUploadStatus(uploadable, new UploadProgress(0, max)));
                    var response = await _apiClient.Upload(stream, uploadable.FileName, uploadable.IsTeams,
                        sent => PublishProgress(new UploadableUploadStatus(uploadable, new UploadProgress(sent, max))),
                        cancellation.Token);
                    // The same response URL serves both the clipboard and the browser.
                    result = new UploadResult { ImageUrl = new ImageUrl { UrlForClipboard = response.Url, UrlForBrowser = response.Url } };
                }
                // IsLastFile is true when no file is waiting at the moment this upload finishes.
                OnUploaded?.Invoke(this, new UploadedEventArgs { Result = result, IsLastFile = WaitingCount == 0 });
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                // A cancelled file is dropped without an error notice.
            }
            catch (Exception e)
            {
                // Set before the event is raised, so a handler can call RetryLastUpload or
                // CancelLastUpload straight away. _current still refers to the failed file.
                _isFailed = true;
                OnUploadError?.Invoke(this, new UploadError(uploadable, e));
                return;
            }
            // Reached after a success or an own cancellation; a failure has already returned
            // above.
            UploadNext();
        }

        private int WaitingCount
        {
            get { lock (_waiting) { return _waiting.Count; } }
        }

        private void PublishProgress(UploadableUploadStatus current)
        {
            // Every progress snapshot is marked as uploading, with the waiting count read under
            // the queue lock.
            _uploadStatus.OnNext(new UploadStatus(true, WaitingCount, current));
        }
    }
}
