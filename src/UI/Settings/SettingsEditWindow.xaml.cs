/*
 * Runs the settings dialog around a view model that is passed in. The constructor makes the view
 * model the DataContext and gives it a callback, so the view model can close this window itself.
 * Once the window has loaded, its height is capped to the current monitor's work area. Button
 * clicks go straight to the view model, and the view model is disposed as the window starts to
 * close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Velretra.MireZo.UI.Settings
{
    public partial class SettingsEditWindow : Window
    {
        /// <summary>
        /// Yields null if DataContext is anything other than this view model type, and every
        /// handler below would then throw a NullReferenceException.
        /// </summary>
        private SettingsEditWindowViewModel ViewModel => DataContext as SettingsEditWindowViewModel;

        public SettingsEditWindow(SettingsEditWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // The callback keeps a reference to this window, and its Close is the only route the
            // view model has to close it.
            viewModel.SetCallback(new ViewModelCallback(this));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMaxHeight();
        }

        private void UpdateMaxHeight()
        {
            // MaxHeightをダイアログが使われているモニターの作業領域の高さに合わせる (タスクバー除く)
            var windowInteropHelper = new WindowInteropHelper(this);
            // Screen.FromHandle picks the monitor that holds most of the window, and its
            // WorkingArea is measured in device pixels.
            var screen = Screen.FromHandle(windowInteropHelper.Handle);
            var workingArea = screen.WorkingArea;

            // M11 turns device pixels into WPF units: at 150% scaling it is about 0.667, so a 1040
            // px work area gives floor(693.3) = 693. Without a presentation source the factor
            // falls back to 1.
            var screenRatio = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice.M11 ?? 1;
            var maxHeight = (int)Math.Floor(workingArea.Height * screenRatio);
            if (maxHeight < ActualHeight)
            {
                // 万が一コンテンツの高さがmaxHeightを超えてたらちょびっと縮める
                MaxHeight = maxHeight - 20;
            }
            else
            {
                // When the content fits, the height is left unlimited.
                MaxHeight = int.MaxValue;
            }
        }

        /// <summary>
        /// Only PerApplicationSettings selects index 1, and every other value falls back to index
        /// 0.
        /// </summary>
        public void SetDisplayTab(SettingsTabs displayTab)
        {
            switch (displayTab)
            {
                case SettingsTabs.PerApplicationSettings:
                    ViewModel.SelectedTabIndex.Value = 1;
                    break;
                default:
                    ViewModel.SelectedTabIndex.Value = 0;
                    break;
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OnOkClick();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OnCancelClick();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // This also runs when the callback closes the window, so the view model is disposed on
            // every close path.
            ViewModel.Dispose();
        }

        private void HintLink_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                Properties.Resources.SettingsPrintScreenHintMessage,
                "Velretra",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        class ViewModelCallback : SettingsEditWindowViewModel.ICallback
        {
            private SettingsEditWindow _view;

            public ViewModelCallback(SettingsEditWindow view)
            {
                _view = view;
            }

            public void Close()
            {
                _view.Close();
            }
        }
    }
}
