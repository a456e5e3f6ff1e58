/*
 * Records a shortcut from the next key press that is not a modifier, together with the modifiers
 * held at that moment, and puts it in ResultShortcutKey before closing. The buttons can set the
 * default key or an unassigned key instead. The caller sets CurrentShortcutKey and
 * DefaultShortcutKey before showing the window, because the labels are filled from them when it
 * loads.
 */
using System.Windows;
using System.Windows.Input;
using Velretra.ShortcutKey.Model;

namespace Velretra.MireZo.UI.Settings
{
    /// <summary>
    /// Modal dialog that records one key combination. ResultShortcutKey stays null when the dialog
    /// is closed without a choice.
    /// </summary>
    public partial class ShortcutKeyEditWindow : Window
    {
        public ShortcutKey.Model.ShortcutKey DefaultShortcutKey { get; set; }

        public ShortcutKey.Model.ShortcutKey CurrentShortcutKey { get; set; }

        public ShortcutKey.Model.ShortcutKey ResultShortcutKey { get; private set; }

        public ShortcutKeyEditWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CurrentKeyText.Text = CurrentShortcutKey?.ToUserFriendlyString();
            DefaultButton.Content = "Default (" + DefaultShortcutKey?.ToUserFriendlyString() + ")";
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            // Without this line, Alt+S would be recorded as System rather than S.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // A modifier pressed on its own keeps the dialog waiting. So for Ctrl+Shift+C, the
            // shortcut is taken when C goes down.
            if (IsModifierKey(key))
            {
                return;
            }

            // This cast keeps WPF's ModifierKeys bits (Alt 1, Control 2, Shift 4, Windows 8), so
            // ShortcutModifierKey must use the same values. For example, Ctrl+Shift gives 6, which
            // is Control | Shift.
            var modifiers = (ShortcutModifierKey)Keyboard.Modifiers;
            ResultShortcutKey = new ShortcutKey.Model.ShortcutKey(modifiers, new ShortcutMainKey(key));
            // Marking the event handled stops the key from reaching the focused control, for
            // example a button that Enter or Space would otherwise press.
            e.Handled = true;
            Close();
        }

        /// <summary>
        /// Both left and right variants are listed because WPF reports each side as a separate Key
        /// value.
        /// </summary>
        private static bool IsModifierKey(Key key)
        {
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                    return true;
                default:
                    return false;
            }
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // If no default was set, this leaves the result null, the same as closing without a
            // choice.
            ResultShortcutKey = DefaultShortcutKey;
            Close();
        }

        private void UnassignButton_Click(object sender, RoutedEventArgs e)
        {
            // Key.None with no modifiers records an unassigned shortcut. This is distinct from a
            // null result, which means nothing was chosen.
            ResultShortcutKey = new ShortcutKey.Model.ShortcutKey(ShortcutModifierKey.None, new ShortcutMainKey(Key.None));
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
