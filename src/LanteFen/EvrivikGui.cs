/*
 * Draws every control of the layout and offers its hit test, event use and click record. Themed is
 * read on each draw, so a change shows on the next event. The flat look comes from six 1×1
 * textures cached in static fields and stretched over each rect. When Themed is off, GUI.Box takes
 * their place.
 */
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Drawing and input half of EvrivikLayout: the flat theme (light text on dark panels, drawn with
/// 1×1 textures) or, when Themed is off, Unity's default boxes and labels.
/// </summary>
internal static class EvrivikGui
{
    /// <summary>
    /// Height of one control row. The layout tests count a labelled box as its insets plus this.
    /// </summary>
    public const float Row = 22f;
    /// <summary>
    /// Used only by TextHeight, so it is independent of Row.
    /// </summary>
    private const float LineHeight = 18f;

    /// <summary>
    /// Static and shared by every caller, so whoever sets it changes all later drawing.
    /// </summary>
    public static bool Themed = true;

    /// <summary>
    /// richText lets the text carry Unity's style tags.
    /// </summary>
    public static readonly GUIStyle Label = new() { richText = true, normal = { textColor = new Color(0.90f, 0.92f, 0.95f) } };

    /// <summary>
    /// Each stays null until Flat first fills it.
    /// </summary>
    private static Texture2D _panel, _face, _accent, _field, _focus, _thumb;
    /// <summary>
    /// One style shared by every scroll bar.
    /// </summary>
    private static readonly GUIStyle ThumbStyle = new();

    public static GUIStyle ScrollThumb
    {
        get
        {
            // The background is set again on every read, so a texture that Flat remade replaces
            // the destroyed one.
            ThumbStyle.normal.background = Flat(ref _thumb, "Thumb", 0.55f, 0.60f, 0.68f);
            return ThumbStyle;
        }
    }

    private static Texture2D Accent => Flat(ref _accent, "Accent", 0.30f, 0.52f, 0.85f);

    public static int LastClickOwner { get; private set; }
    public static Vector2 LastClickPosition { get; private set; }

    /// <summary>
    /// Counts newline-separated lines times 18: "a\nb" gives 36, "" gives 18, and a trailing
    /// newline adds a line ("a\n" gives 36).
    /// </summary>
    public static float TextHeight(string text) => text.Split('\n').Length * LineHeight;

    /// <summary>
    /// Each texture is made on first use, and made again if Unity destroyed it (a destroyed object
    /// compares equal to null).
    /// </summary>
    private static Texture2D Flat(ref Texture2D texture, string name, float r, float g, float b)
    {
        if (texture == null)
        {
            // HideAndDontSave keeps the texture out of the hierarchy and out of saving and
            // unloading.
            texture = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = name, hideFlags = HideFlags.HideAndDontSave };
            texture.SetPixels(new[] { new Color(r, g, b) });
            // Apply uploads the pixel; drawing uses that uploaded copy.
            texture.Apply();
        }
        return texture;
    }

    /// <summary>
    /// Does not check Themed; the caller chooses whether to draw a panel.
    /// </summary>
    public static void DrawSection(Rect rect) => GUI.DrawTexture(rect, Flat(ref _panel, "Panel", 0.12f, 0.14f, 0.18f));

    public static void DrawButton(Rect rect, string text, bool selected)
    {
        if (Themed)
        {
            GUI.DrawTexture(rect, selected ? Accent : Flat(ref _face, "Button", 0.22f, 0.25f, 0.31f));
            // The text is inset 6 px on each side, so width less 12.
            GUI.Label(new Rect(rect.x + 6, rect.y, rect.width - 12, rect.height), text, Label);
        }
        else
        {
            GUI.Box(rect, text);
            // A second box darkens the selected one.
            if (selected)
                GUI.Box(rect, "");
        }
    }

    public static void DrawCheck(Rect rect, string text, bool value)
    {
        // The 16 px box is centred vertically: in a 22 px row it sits 3 px down.
        var box = new Rect(rect.x, rect.y + (rect.height - 16) / 2, 16, 16);
        if (Themed)
        {
            // The mark is an 8×8 accent square inset 4 px, so it sits in the middle of the box.
            DrawField(box, false);
            if (value)
                GUI.DrawTexture(new Rect(box.x + 4, box.y + 4, 8, 8), Accent);
        }
        else
            GUI.Box(box, value ? "✓" : "");
        // The text starts 22 px in, which is the 16 px box plus a 6 px gap, and uses Label in both
        // modes.
        GUI.Label(new Rect(rect.x + 22, rect.y, rect.width - 22, rect.height), text, Label);
    }

    public static void DrawField(Rect rect, bool focused) => GUI.DrawTexture(rect, focused
        ? Flat(ref _focus, "FieldFocused", 0.16f, 0.22f, 0.32f)
        : Flat(ref _field, "Field", 0.08f, 0.09f, 0.12f));

    /// <summary>
    /// The left and top edges count as inside, the right and bottom edges do not. For (10, 10, 300,
    /// 22), x = 10 is in and x = 310 is out.
    /// </summary>
    public static bool Contains(Rect rect, Vector2 point) =>
        point.x >= rect.x && point.x < rect.x + rect.width && point.y >= rect.y && point.y < rect.y + rect.height;

    /// <summary>
    /// Marks the event as consumed, so its type becomes Used for every later control.
    /// </summary>
    public static void Use(Event e) => e.Use();

    /// <summary>
    /// Only the latest click is kept, and nothing here clears it.
    /// </summary>
    public static void NoteClick(int owner, Vector2 position)
    {
        LastClickOwner = owner;
        LastClickPosition = position;
    }
}
