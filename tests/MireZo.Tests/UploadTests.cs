/*
 * Drives the upload view model of a full Station with real files on disk. Each test queues files
 * on the dispatcher thread, then polls the records that the constructor's event handlers fill:
 * uploaded URLs, error messages and a count of finished batches. Retry, cancel and status-window
 * actions are checked by how these records and the visibility streams change. The last test builds
 * the status window view model alone, feeds it a status stream by hand and checks its texts and
 * percent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Forms;
using Velretra.MireZo.Model.Upload;
using Velretra.MireZo.Properties;
using Velretra.MireZo.UI.Upload;
using Xunit;

namespace Velretra.MireZo.Tests
{
    public class UploadTests : IDisposable
    {
        private readonly Station _station = new Station();
        private readonly UploaderViewModel _viewModel;
        private readonly List<string> _uploadedUrls = new List<string>();
        private readonly List<string> _errors = new List<string>();
        /// <summary>
        /// Counts OnAllFilesUploadedEvent raises, which tests wait for after each batch they queue.
        /// </summary>
        private int _allFilesUploaded;

        public UploadTests()
        {
            // The registry is reset before any setting is stored, so values from earlier tests
            // don't leak in. With open-browser off, the finish notice is the copied-link balloon.
            TestEnvironment.ResetRegistry();
            _station.SettingStore.StoreOpenBrowser(false);
            _viewModel = _station.AppViewModel.UploaderViewModel;
            // Handlers are attached before any upload is queued, so no event is missed; the URL
            // recorded is the one meant for the clipboard.
            _station.Uploader.OnUploaded += (_, e) => _uploadedUrls.Add(e.Result.ImageUrl.UrlForClipboard);
            _viewModel.DisplayUploadErrorEvent += (_, message) => _errors.Add(message);
            _viewModel.OnAllFilesUploadedEvent += (_, __) => _allFilesUploaded++;
        }

        public void Dispose()
        {
            _station.Dispose();
        }

        private string WriteFile(string name, int size)
        {
            var path = Path.Combine(_station.AppDir, name);
            // Byte i is (i + name length) mod 256, so files whose names differ in length get
            // different bytes; "first.png" starts 9, 10, 11 and wraps to 0 at index 247.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i + name.Length)).ToArray());
            return path;
        }

        private static string ClipboardText()
        {
            string text = null;
            // The Windows Forms clipboard needs an STA thread, so a short-lived one reads it and
            // is joined before returning.
            var thread = new Thread(() => text = Clipboard.GetText());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return text;
        }

        [Fact]
        public void FilesUploadInOrderAndTheLastLinkIsOnTheClipboard()
        {
            // A 200000-byte file queued before a 10-byte one checks that the queue order holds
            // whatever the sizes.
            var first = WriteFile("first.png", 200000);
            var second = WriteFile("second.gif", 10);

            _station.Dispatcher.Invoke(() =>
            {
                _viewModel.UploadFile(first, false);
                _viewModel.UploadFile(second, false);
            });

            // Both signals are awaited, since each is raised separately.
            TestEnvironment.WaitUntil(() => _allFilesUploaded == 1 && _station.Notifications.Notifications.Count == 1);
            Assert.Equal(2, _uploadedUrls.Count);
            // The returned URLs are file URIs whose local paths hold the uploaded bytes, compared
            // in the order the files were queued.
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(new Uri(_uploadedUrls[0]).LocalPath));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(new Uri(_uploadedUrls[1]).LocalPath));
            Assert.Equal(_uploadedUrls[1], ClipboardText());
            // With open-browser off, one balloon tells that the link was copied, after the last file.
            Assert.Equal(Resources.UploaderCopiedFileUrl, _station.Notifications.Notifications.Single().Content);
            Assert.Empty(_errors);
        }

        [Fact]
        public void AFailedFileHoldsTheQueueUntilRetryOrCancel()
        {
            var missing = Path.Combine(_station.AppDir, "missing.png");
            var next = WriteFile("next.png", 10);

            _station.Dispatcher.Invoke(() =>
            {
                _viewModel.UploadFile(missing, false);
                _viewModel.UploadFile(next, false);
            });

            TestEnvironment.WaitUntil(() => _errors.Count == 1);
            // Only the prefix is checked, so any text after the formatted file name doesn't
            // matter.
            Assert.StartsWith(string.Format(Resources.UploaderFailedToUploadFile, "missing.png"), _errors[0]);
            // Pauses to show that next.png stays queued behind the failed file instead of
            // uploading.
            Thread.Sleep(200);
            Assert.Empty(_uploadedUrls);

            // Creating the file first lets the retry of the same path succeed, after which the
            // held file goes through too.
            WriteFile("missing.png", 5);
            _station.Dispatcher.Invoke(_viewModel.OnUploadErrorRetryClick);
            TestEnvironment.WaitUntil(() => _allFilesUploaded == 1);
            Assert.Equal(2, _uploadedUrls.Count);

            File.Delete(missing);
            _station.Dispatcher.Invoke(() =>
            {
                _viewModel.UploadFile(missing, false);
                // The second file is queued with true, and its URL is later expected to contain
                // "/teams/".
                _viewModel.UploadFile(next, true);
            });
            TestEnvironment.WaitUntil(() => _errors.Count == 2);
            // Cancel drops the failed file and lets the queue move on, so only next.png adds a
            // URL.
            _station.Dispatcher.Invoke(_viewModel.OnUploadErrorCancelClick);
            TestEnvironment.WaitUntil(() => _allFilesUploaded == 2);
            Assert.Equal(3, _uploadedUrls.Count);
            Assert.Contains("/teams/", _uploadedUrls[2]);
        }

        [Fact]
        public void CancellingTheFileInFlightDropsItWithoutAnErrorAndTheStatusWindowFollows()
        {
            // 3 MiB (3145728 bytes) keeps the upload in flight long enough to cancel it partway
            // through.
            var large = WriteFile("large.png", 3 * 1024 * 1024);
            var small = WriteFile("small.png", 10);
            var windowVisible = new List<bool>();
            var menuItemVisible = new List<bool>();
            _viewModel.IsUploadStatusWindowVisible.Subscribe(windowVisible.Add);
            _viewModel.IsDisplayUploadStatusContextMenuItemVisible.Subscribe(menuItemVisible.Add);
            var bothQueued = false;
            var cancelled = false;
            _viewModel.UploadStatus.Subscribe(status =>
            {
                // A first chunk may be sent before UploadFile returns, so cancelling waits until
                // both files are queued.
                if (bothQueued && !cancelled && status.CurrentUploadableUploadStatus?.Progress.Current > 0)
                {
                    // The flag is set before acting, so later status updates don't cancel a second
                    // time.
                    cancelled = true;
                    // Hide, show again from the tray, then cancel the file in flight.
                    _viewModel.OnCloseUploadStatusRequested();
                    _viewModel.OnTasktrayDisplayUploadStatusClick();
                    _viewModel.OnCancelCurrentFileRequested();
                }
            });

            _station.Dispatcher.Invoke(() =>
            {
                _viewModel.UploadFile(large, false);
                _viewModel.UploadFile(small, false);
                bothQueued = true;
            });

            TestEnvironment.WaitUntil(() => _allFilesUploaded == 1);
            // Only small.png arrives and only one file lands in UploadDir, so the cancelled upload
            // leaves nothing behind.
            Assert.Single(_uploadedUrls);
            Assert.EndsWith(".png", _uploadedUrls[0]);
            Assert.Single(Directory.GetFiles(_station.UploadDir));
            Assert.Empty(_errors);
            // Window: hidden at start, shown for the upload, hidden by the close, shown again from
            // the tray, hidden at the end; the menu item is shown only while the window is closed
            // mid-upload.
            Assert.Equal(new[] { false, true, false, true, false }, windowVisible);
            Assert.Equal(new[] { false, true, false, false }, menuItemVisible);
        }

        [Fact]
        public void StatusWindowTextsFollowTheFileInFlight()
        {
            // Status is fed straight through a BehaviorSubject, without a Station, and each OnNext
            // is expected to show in the view model before the asserts run.
            var status = new BehaviorSubject<UploadStatus>(new UploadStatus(false, 0, null));
            var viewModel = new UploadStatusWindowViewModel(new UploadStatusSharedState(status));
            var file = new FileUploadable(Path.Combine("dir", "shot.png"), false);

            status.OnNext(new UploadStatus(true, 2, new UploadableUploadStatus(file, new UploadProgress(131072, 524288))));
            Assert.Equal("shot.png", viewModel.UploadingFileName.Value);
            // The remaining count includes the file in flight: 2 queued shows "3", and 0 shows
            // "1".
            Assert.Equal("3", viewModel.RemainingFiles.Value);
            // 131072 of 524288 bytes is 25 percent; dividing by 1024 gives 128.00 KB / 512.00 KB.
            Assert.Equal(25, viewModel.UploadProgressPercent.Value);
            Assert.Equal(string.Format("{0:f2} KB / {1:f2} KB", 128.0, 512.0), viewModel.TransferedDataSize.Value);

            status.OnNext(new UploadStatus(true, 0, new UploadableUploadStatus(file, new UploadProgress(1572864, 3145728))));
            // At 1572864 of 3145728 bytes the text switches to MB, giving 1.50 MB / 3.00 MB; using
            // string.Format keeps the expected decimal separator in the current culture.
            Assert.Equal(string.Format("{0:f2} MB / {1:f2} MB", 1.5, 3.0), viewModel.TransferedDataSize.Value);
            Assert.Equal("1", viewModel.RemainingFiles.Value);

            // An idle status clears the name to empty and sets the percent to zero.
            status.OnNext(new UploadStatus(false, 0, null));
            Assert.Equal("", viewModel.UploadingFileName.Value);
            Assert.Equal(0, viewModel.UploadProgressPercent.Value);

            var closeRequested = false;
            viewModel.OnCloseWindowRequested += (_, __) => closeRequested = true;
            // Dismiss asks for the window to close by raising the event.
            viewModel.DismissCommand.Execute(null);
            Assert.True(closeRequested);
        }
    }
}
