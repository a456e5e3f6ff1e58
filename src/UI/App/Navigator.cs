using System;
using System.Linq;
using System.Windows;
using Velretra.MireZo.UI.Settings;

namespace Velretra.MireZo.UI.App
{
    /// <summary>
    /// Opens the settings window, one at a time.
    /// </summary>
    public class Navigator
    {
        private readonly Func<SettingsEditWindowViewModel> _createSettingsEditWindowViewModel;

        public Navigator(Func<SettingsEditWindowViewModel> createSettingsEditWindowViewModel)
        {
            _createSettingsEditWindowViewModel = createSettingsEditWindowViewModel;
        }

        /// <summary>
        /// An open window is brought forward and switched to the tab.
        /// </summary>
        public void NavigateToSettingsEditWindow(SettingsTabs tab)
        {
            var window = Application.Current.Windows.OfType<SettingsEditWindow>().FirstOrDefault();
            if (window == null)
            {
                window = new SettingsEditWindow(_createSettingsEditWindowViewModel());
                window.Show();
            }
            window.SetDisplayTab(tab);
            window.Activate();
        }
    }
}
