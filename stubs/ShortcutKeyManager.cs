// Stand-in for Velretra.ShortcutKey.UI: global hotkeys are a Windows keyboard hook, so this keeps the
// bindings and OnKeyPressed takes the place of the hook.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Velretra.ShortcutKey.Model;

namespace Velretra.ShortcutKey.UI
{
    public class ShortcutKeyManager
    {
        private readonly Dictionary<string, Binding> _bindings = new Dictionary<string, Binding>();
        private bool _started;

        public void Start()
        {
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, EventHandler<ShortcutKeyEventArgs> handler)
        {
            _bindings[name] = new Binding(key, modifiers, handler);
        }

        public void Remove(string name)
        {
            _bindings.Remove(name);
        }

        public bool OnKeyPressed(Key key, ModifierKeys modifiers)
        {
            if (!_started)
            {
                return false;
            }
            foreach (var binding in _bindings.Values)
            {
                if (binding.Key == key && binding.Modifiers == modifiers)
                {
                    var args = new ShortcutKeyEventArgs();
                    binding.Handler(this, args);
                    return args.Handled;
                }
            }
            return false;
        }

        private class Binding
        {
            public Binding(Key key, ModifierKeys modifiers, EventHandler<ShortcutKeyEventArgs> handler)
            {
                Key = key;
                Modifiers = modifiers;
                Handler = handler;
            }

            public Key Key { get; }

            public ModifierKeys Modifiers { get; }

            public EventHandler<ShortcutKeyEventArgs> Handler { get; }
        }
    }
}
