/*
 * Turns each UploadStatus from the shared stream into the strings and percentage that the status
 * window binds to. Cancel passes straight to the shared state. Dismiss raises
 * OnCloseWindowRequested, which the window answers by closing itself. The one status subscription
 * lives in _disposables until Dispose, which the window calls once it has closed.
 */
using System;
using System.Reactive.Disposables;
using Velretra.MireZo.Model.Upload;
using Velretra.MireZo.UI.Utils;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Velretra.MireZo.UI.Upload
{
    class UploadStatusWindowViewModel : IDisposable
    {
        public ReactiveProperty<string> UploadingFileName { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> RemainingFiles { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<int> UploadProgressPercent { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> TransferedDataSize { get; } = new ReactiveProperty<string>();

        public RelayCommand CancelCommand { get; }
        public RelayCommand DismissCommand { get; }

        public event EventHandler OnCloseWindowRequested;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public UploadStatusWindowViewModel(UploadStatusSharedState uploadStatusSharedState)
        {
            // The view model keeps no reference to the shared state, and the command forwards to
            // its cancel request.
            CancelCommand = new RelayCommand(uploadStatusSharedState.RequestCancelCurrentFile);
            DismissCommand = new RelayCommand(() =>
            {
                OnCloseWindowRequested?.Invoke(this, EventArgs.Empty);
            });

            uploadStatusSharedState.UploadStatus
                .Subscribe(OnStatusUpdated)
                .AddTo(_disposables);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        private void OnStatusUpdated(UploadStatus uploadStatus)
        {
            // When no item is current, every field is cleared and the progress bar reset to 0.
            var uploadableUploadStatus = uploadStatus.CurrentUploadableUploadStatus;
            if (uploadableUploadStatus == null)
            {
                UploadingFileName.Value = "";
                RemainingFiles.Value = "";
                TransferedDataSize.Value = "";

                UploadProgressPercent.Value = 0;

                return;
            }

            // The count includes the file being sent: 2 waiting gives "3".
            UpdateRemainingFiles(uploadStatus.WaitingCount);

            // Multiplying before dividing keeps the percentage whole: Current 512 and Max 2048
            // give 51200 / 2048 = 25.
            var progress = 100 * uploadableUploadStatus.Progress.Current / uploadableUploadStatus.Progress.Max;
            UploadProgressPercent.Value = (int) progress;

            // Only file uploadables can be shown. Any other type throws from inside the status
            // subscriber.
            var fileUploadable = uploadableUploadStatus.Uploadable as FileUploadable;
            if (fileUploadable != null)
            {
                UpdateTransferedDataSize(uploadableUploadStatus.Progress);

                UploadingFileName.Value = fileUploadable.FileName;
            }
            else
            {
                throw new ArgumentException("Unsupported uploadable type : " + uploadableUploadStatus.Uploadable.GetType());
            }
        }

        private void UpdateRemainingFiles(int waitingCount)
        {
            var remainingFiles = waitingCount + 1;
            RemainingFiles.Value = remainingFiles.ToString();
        }

        private void UpdateTransferedDataSize(UploadProgress progress)
        {
            // Totals up to 1 MiB are shown in KB, so Current 524288 and Max 1048576 give "512.00
            // KB / 1024.00 KB". Larger totals switch to MB, so a Max of 3145728 shows as 3.00 MB.
            if (progress.Max <= 1048576)
            {
                var transferred = progress.Current / 1024.0;
                var max = progress.Max / 1024.0;

                TransferedDataSize.Value = string.Format("{0:f2} KB / {1:f2} KB", transferred, max);
                return;
            }

            var transferredInMB = progress.Current / 1048576.0;
            var maxInMB = progress.Max / 1048576.0;

            TransferedDataSize.Value = string.Format("{0:f2} MB / {1:f2} MB", transferredInMB, maxInMB);
        }
    }
}
