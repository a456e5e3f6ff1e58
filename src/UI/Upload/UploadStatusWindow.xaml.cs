/*
 * Shows upload progress in a small window kept in the bottom-right corner of the primary work
 * area. The constructor builds the view model from the shared state and closes the window when the
 * view model asks for it. When the native handle exists, the window gets the tool-window extended
 * style. A close attempt while the shared state says the status is visible is cancelled and passed
 * on as a close request on the shared state.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Velretra.MireZo.UI.Upload
{
    public partial class UploadStatusWindow : Window
    {
        private static class NativeMethods
        {
            public const int GWL_EXSTYLE = -20;
            /// <summary>
            /// This Win32 extended style keeps the window off the taskbar and out of Alt+Tab.
            /// </summary>
            public const int WS_EX_TOOLWINDOW = 0x80;

            [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
            public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll")]
            public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        }

        private readonly UploadStatusSharedState _uploadStatusSharedState;

        public UploadStatusWindow(UploadStatusSharedState uploadStatusSharedState)
        {
            InitializeComponent();

            _uploadStatusSharedState = uploadStatusSharedState;

            var viewModel = new UploadStatusWindowViewModel(uploadStatusSharedState);
            DataContext = viewModel;

            viewModel.OnCloseWindowRequested += (_, __) =>
            {
                Close();
            };
        }

        /// <summary>
        /// SourceInitialized is the first point at which the HWND exists, so the native style can
        /// be changed here.
        /// </summary>
        private void UploadStatusWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            AddToolWindowStyleToExStyle();
        }

        private void UploadStatusWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            MoveToWorkSpaceRightBottom();

            // Converts the application's icon handle into a WPF BitmapSource for the header image.
            VelretraIconImage.Source =
                Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.IconGyazowin.Handle, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
        }

        private void UploadStatusWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The position depends on ActualWidth and ActualHeight, so every resize moves the
            // window back into the corner.
            MoveToWorkSpaceRightBottom();
        }

        private void UploadStatusWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_uploadStatusSharedState.IsUploadStatusVisible)
            {
                e.Cancel = true;

                // BeginInvoke delays the request until this Closing handler has returned, so the
                // request is handled outside the cancelled close.
                Dispatcher.BeginInvoke((Action) _uploadStatusSharedState.RequestCloseUploadStatus);
            }
        }

        private void UploadStatusWindow_OnClosed(object sender, EventArgs e)
        {
            ((UploadStatusWindowViewModel) DataContext).Dispose();
        }

        private void MoveToWorkSpaceRightBottom()
        {
            // SystemParameters.WorkArea covers the primary monitor in WPF units, and the window
            // keeps a 10-unit gap from its right and bottom edges.
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
        }

        private void AddToolWindowStyleToExStyle()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The OR keeps the existing extended styles and only adds the tool-window bit.
            var styles = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE) | NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, styles);
        }
    }
}
