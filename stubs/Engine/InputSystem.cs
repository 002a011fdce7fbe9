// Stand-in for Unity's Input System (UnityEngine.InputSystem), not the real one: the start sets
// which key was pressed in a frame.
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public enum Key { None, Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

public class KeyControl
{
    public bool wasPressedThisFrame { get; set; }
}

public class Keyboard
{
    private readonly Dictionary<Key, KeyControl> _keys = new();

    public static Keyboard current { get; } = new();

    public KeyControl this[Key key] => _keys.TryGetValue(key, out var control) ? control : _keys[key] = new KeyControl();
}
