// Stand-in for Velretra.ShortcutKey.Model: the same shortcut key model and defaults, built on the
// WPF Key and ModifierKeys types from WindowsBase; key names are the plain enum names.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using InputKey = System.Windows.Input.Key;

namespace Velretra.ShortcutKey.Model
{
    [Flags]
    public enum ShortcutModifierKey
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    public static class ShortcutModifierKeyExtensions
    {
        public static ModifierKeys ToModifierKeys(this ShortcutModifierKey key)
        {
            return (ModifierKeys)(int)key;
        }
    }

    public class ShortcutMainKey
    {
        public ShortcutMainKey(Key key)
        {
            Key = key;
        }

        public Key Key { get; }

        public bool IsNoneKey => Key == Key.None;
    }

    public class ShortcutKey
    {
        public ShortcutKey(ShortcutModifierKey modifierKey, ShortcutMainKey key)
        {
            ModifierKey = modifierKey;
            Key = key;
        }

        public ShortcutModifierKey ModifierKey { get; }

        public ShortcutMainKey Key { get; }

        public bool IsDisabled => Key.IsNoneKey;

        public override string ToString()
        {
            return Format(Key.Key.ToString());
        }

        public string ToUserFriendlyString()
        {
            var key = Key.Key;
            if (key >= InputKey.D0 && key <= InputKey.D9)
            {
                return Format((key - InputKey.D0).ToString());
            }
            if (key >= InputKey.NumPad0 && key <= InputKey.NumPad9)
            {
                return Format((key - InputKey.NumPad0).ToString());
            }
            return Format(key == InputKey.Snapshot ? "PrintScreen" : key.ToString());
        }

        private string Format(string keyName)
        {
            var parts = new List<string>();
            if (ModifierKey.HasFlag(ShortcutModifierKey.Control))
            {
                parts.Add("Ctrl");
            }
            if (ModifierKey.HasFlag(ShortcutModifierKey.Alt))
            {
                parts.Add("Alt");
            }
            if (ModifierKey.HasFlag(ShortcutModifierKey.Shift))
            {
                parts.Add("Shift");
            }
            if (ModifierKey.HasFlag(ShortcutModifierKey.Windows))
            {
                parts.Add("Win");
            }
            parts.Add(keyName);
            return string.Join(" + ", parts);
        }
    }

    public class ShortcutKeyEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public static class DefaultShortcutKeys
    {
        private const ShortcutModifierKey CtrlShift = ShortcutModifierKey.Control | ShortcutModifierKey.Shift;
        private const ShortcutModifierKey CtrlAltShift = ShortcutModifierKey.Control | ShortcutModifierKey.Alt | ShortcutModifierKey.Shift;

        public static readonly ShortcutKey CaptureImage = new ShortcutKey(CtrlShift, new ShortcutMainKey(Key.C));
        public static readonly ShortcutKey CaptureImageInverse = new ShortcutKey(CtrlAltShift, new ShortcutMainKey(Key.C));
        public static readonly ShortcutKey CaptureGif = new ShortcutKey(CtrlShift, new ShortcutMainKey(Key.G));
        public static readonly ShortcutKey CaptureGifInverse = new ShortcutKey(CtrlAltShift, new ShortcutMainKey(Key.G));
        public static readonly ShortcutKey CaptureFullscreen = new ShortcutKey(CtrlShift, new ShortcutMainKey(Key.F));
        public static readonly ShortcutKey CaptureFullscreenInverse = new ShortcutKey(CtrlAltShift, new ShortcutMainKey(Key.F));
        public static readonly ShortcutKey CaptureFullscreenGif = new ShortcutKey(ShortcutModifierKey.None, new ShortcutMainKey(Key.None));
        public static readonly ShortcutKey CaptureFullscreenGifInverse = new ShortcutKey(ShortcutModifierKey.None, new ShortcutMainKey(Key.None));
        public static readonly ShortcutKey DoneAutoRecording = new ShortcutKey(CtrlShift, new ShortcutMainKey(Key.R));
    }
}
