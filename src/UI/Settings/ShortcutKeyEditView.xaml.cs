/*
 * A WPF control that shows one shortcut key and lets the user pick a new one in a modal
 * ShortcutKeyEditWindow. The ShortcutKey dependency property and the inner view model's
 * SelectedShortcutKey are kept in step both ways. Setting the property passes the value to the
 * view model through OnShortcutKeyChanged. A key picked in the dialog goes into the view model,
 * and the Loaded subscription writes it back to the property.
 */
using Velretra.MireZo.UI.App;
using Velretra.ShortcutKey.Model;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Velretra.MireZo.UI.Settings {
    public partial class ShortcutKeyEditView : UserControl {
        public ShortcutKey.Model.ShortcutKey ShortcutKey {
            get { return (Velretra.ShortcutKey.Model.ShortcutKey)GetValue(ShortcutKeyProperty); }
            set { SetValue(ShortcutKeyProperty, value); }
        }

        /// <summary>
        /// The default value is null, and every change goes to OnShortcutKeyChanged.
        /// </summary>
        public static readonly DependencyProperty ShortcutKeyProperty = DependencyProperty.Register("ShortcutKey", typeof(ShortcutKey.Model.ShortcutKey), typeof(ShortcutKeyEditView),
                                                                       new PropertyMetadata(null, OnShortcutKeyChanged));

        /// <summary>
        /// When the subscription writes a value back to the property, the view model gets that same
        /// value here; its equality check returns early, which ends the round trip.
        /// </summary>
        private static void OnShortcutKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            (obj as ShortcutKeyEditView)?.ViewModel.OnShortcutKeyPropChanged(e.NewValue as ShortcutKey.Model.ShortcutKey);
        }

        public ShortcutKey.Model.ShortcutKey DefaultShortcutKey {
            get { return (ShortcutKey.Model.ShortcutKey)GetValue(DefaultShortcutKeyProperty); }
            set { SetValue(DefaultShortcutKeyProperty, value); }
        }

        /// <summary>
        /// Has no change callback; the value is read only when the dialog opens.
        /// </summary>
        public static readonly DependencyProperty DefaultShortcutKeyProperty = DependencyProperty.Register("DefaultShortcutKey", typeof(ShortcutKey.Model.ShortcutKey), typeof(ShortcutKeyEditView),
                                                                       new PropertyMetadata(null));

        /// <summary>
        /// Valid only after the constructor sets RootGrid.DataContext.
        /// </summary>
        private ShortcutKeyEditViewModel ViewModel => (ShortcutKeyEditViewModel)RootGrid.DataContext;

        private CompositeDisposable _disposables = new CompositeDisposable();

        public ShortcutKeyEditView() {
            InitializeComponent();

            // Set right after InitializeComponent, because ViewModel and every property callback
            // read it.
            RootGrid.DataContext = new ShortcutKeyEditViewModel();

            // Subscriptions are made on Loaded and released on Unloaded, so a control that is
            // unloaded and loaded again (a settings tab switched away and back) still pushes picks
            // to ShortcutKey.
            Loaded += (_, __) => { ViewModel.SelectedShortcutKey.Subscribe(x => ShortcutKey = x).AddTo(_disposables); };
            Unloaded += (_, __) => { _disposables.Clear(); };
        }

        /// <summary>
        /// Highlights the text box while the modal dialog is open, and seeds the dialog with the
        /// current key and a default key.
        /// </summary>
        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                TextBox.Background = Brushes.AliceBlue;
                var currentKey = ViewModel.SelectedShortcutKey.Value;
                var editWindow = new ShortcutKeyEditWindow();
                // Without a default key, the dialog gets one with no modifier and Key.None.
                if (DefaultShortcutKey == null) {
                    editWindow.DefaultShortcutKey = new ShortcutKey.Model.ShortcutKey(ShortcutModifierKey.None, new ShortcutMainKey(Key.None));
                } else {
                    editWindow.DefaultShortcutKey = DefaultShortcutKey;
                }
                editWindow.CurrentShortcutKey = currentKey;

                // App-wide shortcut handling stays off while the dialog is shown; the finally
                // block turns it back on and restores the background even if the dialog throws.
                AppShortcutKeyManager.TemporaryDisabled = true;
                editWindow.ShowDialog();
                var result = editWindow.ResultShortcutKey;
                // A null result leaves the current key unchanged.
                if (result != null) {
                    ViewModel.OnShortcutKeyPropChanged(result);
                }
            } finally {
                AppShortcutKeyManager.TemporaryDisabled = false;
                TextBox.Background = Brushes.White;
            }
        }
    }
}
