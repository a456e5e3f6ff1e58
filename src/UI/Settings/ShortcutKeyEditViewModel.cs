/*
 * Holds the selected shortcut key for one ShortcutKeyEditView and turns it into display text.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Velretra.ShortcutKey.Model;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Velretra.MireZo.UI.Settings {
    public sealed class ShortcutKeyEditViewModel : IDisposable {
        /// <summary>
        /// Each read maps SelectedShortcutKey through ShortcutKeyToString into a new derived
        /// property and adds that property to _disposables.
        /// </summary>
        public ReactiveProperty<string> CurrentShortcutKey => SelectedShortcutKey.Select(key => ShortcutKeyToString(key)).ToReactiveProperty().AddTo(_disposables);
        public ReactiveProperty<ShortcutKey.Model.ShortcutKey> SelectedShortcutKey { get; } = new ReactiveProperty<ShortcutKey.Model.ShortcutKey>();

        private CompositeDisposable _disposables = new CompositeDisposable();

        public ShortcutKeyEditViewModel() {
        }

        /// <summary>
        /// Returns early when the value equals the current one, so no change notification is raised
        /// for a value that is already set.
        /// </summary>
        public void OnShortcutKeyPropChanged(ShortcutKey.Model.ShortcutKey shortcutKey) {
            if (SelectedShortcutKey.Value == shortcutKey) {
                return;
            }
            SelectedShortcutKey.Value = shortcutKey;
        }

        public void Dispose() {
            _disposables.Dispose();
        }

        /// <summary>
        /// A null key gives an empty string, and a disabled key gives the unassigned text; any
        /// other key uses its own user-friendly form.
        /// </summary>
        private string ShortcutKeyToString(ShortcutKey.Model.ShortcutKey shortcutKey) {
            if (shortcutKey == null) {
                return "";
            }
            if (shortcutKey.IsDisabled) {
                return Properties.Resources.ShortcutKeyEditUnassigned;
            }
            return shortcutKey.ToUserFriendlyString();
        }
    }
}
