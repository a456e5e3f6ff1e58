/*
 * A small notification window shows the caller's message with two buttons. Each button runs its
 * callback, if one was given, and then closes the window. It also places itself in the lower-right
 * corner of the screen's work area.
 */
using System;
using System.Windows;

namespace Velretra.MireZo.UI.App
{
    public partial class ReplayNotificationWindow : Window
    {
        private readonly Action _onLaunch;
        private readonly Action _onOptions;

        public ReplayNotificationWindow(string message, Action onLaunch, Action onOptions)
        {
            InitializeComponent();
            MessageText.Text = message;
            _onLaunch = onLaunch;
            _onOptions = onOptions;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This uses ActualWidth and ActualHeight, which stay zero until the first layout pass.
            // WorkArea excludes the taskbar, and the window sits 10 pixels in from its right and
            // bottom edges.
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
        }

        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            _onLaunch?.Invoke();
            Close();
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            _onOptions?.Invoke();
            Close();
        }
    }
}
