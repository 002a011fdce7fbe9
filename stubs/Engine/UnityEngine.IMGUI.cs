// Stand-in for Unity's immediate mode GUI (GUI, GUIStyle, Event), not the real one: nothing is
// rendered; what a repaint draws is recorded in GUI.Drawn, at its place on screen, so that the
// start and the tests can read the window.
using System.Collections.Generic;

namespace UnityEngine;

public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }
public enum KeyCode { None, Backspace, Return, Escape, KeypadEnter }

public class Event
{
    public static Event current { get; set; }
    public EventType type { get; set; }
    public Vector2 mousePosition { get; set; }
    public int button { get; set; }
    public KeyCode keyCode { get; set; }
    public char character { get; set; }
    public Vector2 delta { get; set; }

    public void Use() => type = EventType.Used;
}

public class GUIStyleState
{
    public Color textColor { get; set; }
    public Texture2D background { get; set; }
}

public class GUIStyle
{
    public GUIStyleState normal { get; set; } = new();
    public bool richText { get; set; }
}

public static class GUI
{
    /// <summary>Kind (Box, Label, Texture), rectangle on screen and text (a texture's name).</summary>
    public static readonly List<(string Kind, Rect Rect, string Text)> Drawn = new();
    private static readonly Stack<Vector2> Groups = new();
    private static Vector2 _origin;

    public static bool enabled { get; set; } = true;

    private static void Draw(string kind, Rect rect, string text)
    {
        if (Event.current?.type == EventType.Repaint)
            Drawn.Add((kind, new Rect(rect.x + _origin.x, rect.y + _origin.y, rect.width, rect.height), text));
    }

    public static void Box(Rect position, string text, GUIStyle style = null) => Draw("Box", position, text);
    public static void Label(Rect position, string text, GUIStyle style = null) => Draw("Label", position, text);
    public static void DrawTexture(Rect position, Texture image) => Draw("Texture", position, image.name);

    /// <summary>Inside a group, rectangles and the mouse position are local to it, as in Unity.</summary>
    public static void BeginGroup(Rect position)
    {
        var corner = new Vector2(position.x, position.y);
        Groups.Push(corner);
        _origin += corner;
        if (Event.current != null)
            Event.current.mousePosition -= corner;
    }

    public static void EndGroup()
    {
        var corner = Groups.Pop();
        _origin -= corner;
        if (Event.current != null)
            Event.current.mousePosition += corner;
    }
}
