/*
 * Stands between the Uploader and the UI. It queues files, passes retry and cancel requests on,
 * and turns uploader events into UI events. After each successful upload it copies the URL to the
 * clipboard, then opens the browser or shows a balloon. A nested helper decides whether the status
 * window and the tray menu item for it are visible, using the status stream together with the
 * user's hide and show requests. Handlers and the status subscription are attached in the
 * constructor, and nothing here removes them.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Velretra.MireZo.Model;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.Model.Upload;
using Velretra.MireZo.Properties;
using Velretra.Base.Setting.Store;
using Reactive.Bindings.Extensions;

namespace Velretra.MireZo.UI.Upload
{
    public class UploaderViewModel
    {
        public IObservable<UploadStatus> UploadStatus => _uploader.UploadStatus;
        public IObservable<bool> IsUploadStatusWindowVisible => _statusWindowVisibilityDelegate.IsUploadStatusWindowVisible;
        public IObservable<bool> IsDisplayUploadStatusContextMenuItemVisible => _statusWindowVisibilityDelegate.IsDisplayUploadStatusContextMenuItemVisible;

        private readonly StatusWindowVisibilityDelegate _statusWindowVisibilityDelegate = new StatusWindowVisibilityDelegate();
        private readonly Uploader _uploader;
        private readonly IShellService _shellService;
        private readonly ISettingStore _settingStore;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public event EventHandler<string> DisplayUploadErrorEvent;
        public event EventHandler OnAllFilesUploadedEvent;

        public UploaderViewModel(Uploader uploader, IShellService shellService, ISettingStore settingStore)
        {
            _uploader = uploader;
            _shellService = shellService;
            _settingStore = settingStore;

            _uploader.OnUploaded += (_, e) =>
            {
                OnUploaded(e.Result, e.IsLastFile);
            };

            _uploader.OnUploadError += (_, error) =>
            {
                OnUploadError(error);
            };

            _uploader.OnAllFilesUploaded += (_, __) =>
            {
                OnAllFilesUploadedEvent?.Invoke(this, EventArgs.Empty);
            };

            _uploader.UploadStatus
                .Subscribe(OnStatusUpdated)
                .AddTo(_disposables);
        }

        public void UploadFile(string filePath, bool isTeams)
        {
            _uploader.EnqueueFile(filePath, isTeams);
        }

        public void OnUploadErrorRetryClick()
        {
            _uploader.RetryLastUpload();
        }

        public void OnUploadErrorCancelClick()
        {
            _uploader.CancelLastUpload();
        }

        public void OnCancelCurrentFileRequested()
        {
            _uploader.CancelCurrentUpload();
        }

        public void OnCloseUploadStatusRequested()
        {
            _statusWindowVisibilityDelegate.OnCloseUploadStatusRequested();
        }

        public void OnTasktrayDisplayUploadStatusClick()
        {
            _statusWindowVisibilityDelegate.OnTasktrayDisplayUploadStatusClick();
        }

        private void OnStatusUpdated(UploadStatus status)
        {
            _statusWindowVisibilityDelegate.OnStatusUpdated(status);
        }

        /// <summary>
        /// The clipboard is set before the browser opens. A stored open-browser setting of null
        /// counts as true.
        /// </summary>
        private async void OnUploaded(UploadResult uploadResult, bool isLastFile)
        {
            await _shellService.SetClipboardText(uploadResult.ImageUrl.UrlForClipboard);

            if (_settingStore.LoadOpenBrowser() ?? true)
            {
                _shellService.OpenUrlInBrowser(uploadResult.ImageUrl.UrlForBrowser);
            }
            else if (isLastFile)
            {
                _shellService.SendBalloonMessage(
                    title: "Velretra",
                    content: Resources.UploaderCopiedFileUrl);
            }
        }

        private void OnUploadError(UploadError uploadError)
        {
            // File uploads put the file name in the message, followed by the exception text after
            // a blank line. Other kinds show only the exception message.
            var fileUploadable = uploadError.Uploadable as FileUploadable;
            if (fileUploadable != null)
            {
                var message = string.Format(Resources.UploaderFailedToUploadFile, fileUploadable.FileName);
                var exceptionMessage = uploadError.Exception.Message;
                DisplayUploadErrorEvent?.Invoke(this, $"{message}\n\n{exceptionMessage}");
            }
            else
            {
                DisplayUploadErrorEvent?.Invoke(this, uploadError.Exception.Message);
            }
        }

        private class StatusWindowVisibilityDelegate
        {
            /// <summary>
            /// DistinctUntilChanged drops repeated values, because every status update pushes a
            /// value even when visibility stays the same.
            /// </summary>
            public IObservable<bool> IsUploadStatusWindowVisible => _isUploadStatusWindowVisible.DistinctUntilChanged();
            public IObservable<bool> IsDisplayUploadStatusContextMenuItemVisible => _isDisplayUploadStatusContextMenuItemVisible;

            /// <summary>
            /// BehaviorSubject starts at false and replays its latest value to each new subscriber.
            /// </summary>
            private readonly BehaviorSubject<bool> _isUploadStatusWindowVisible = new BehaviorSubject<bool>(false);

            private readonly BehaviorSubject<bool> _isDisplayUploadStatusContextMenuItemVisible =
                new BehaviorSubject<bool>(false);

            private UploadStatus _lastUploadStatus = null;
            /// <summary>
            /// True after the user has hidden the window during the current upload run. While it is
            /// set, further uploading statuses keep the window hidden.
            /// </summary>
            private bool _hideStatusRequested = false;

            /// <summary>
            /// A hidden window exposes the tray item that can bring it back. Re-checking the last
            /// status applies the hide at once instead of waiting for the next update.
            /// </summary>
            public void OnCloseUploadStatusRequested()
            {
                _hideStatusRequested = true;

                _isDisplayUploadStatusContextMenuItemVisible.OnNext(true);

                if (_lastUploadStatus != null)
                {
                    OnStatusUpdated(_lastUploadStatus);
                }
            }

            public void OnStatusUpdated(UploadStatus status)
            {
                // Ending an upload run clears the hide request and the tray item, so the next run
                // shows the window again. For example, if the user closes the window mid-upload,
                // it stays hidden until IsUploading turns false, and then the flag resets.
                if (!status.IsUploading)
                {
                    _hideStatusRequested = false;

                    _isDisplayUploadStatusContextMenuItemVisible.OnNext(false);
                }

                if (status.IsUploading && !_hideStatusRequested)
                {
                    _isUploadStatusWindowVisible.OnNext(true);
                }
                else
                {
                    _isUploadStatusWindowVisible.OnNext(false);
                }

                _lastUploadStatus = status;
            }

            /// <summary>
            /// The opposite of the close request: the hide is cleared, the tray item is hidden, and
            /// the window reappears if the last status still shows uploading.
            /// </summary>
            public void OnTasktrayDisplayUploadStatusClick()
            {
                _hideStatusRequested = false;

                _isDisplayUploadStatusContextMenuItemVisible.OnNext(false);

                if (_lastUploadStatus != null)
                {
                    OnStatusUpdated(_lastUploadStatus);
                }
            }
        }
    }
}
