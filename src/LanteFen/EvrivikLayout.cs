/*
 * Works out each control's rectangle from a running cursor, so callers give sizes but never
 * positions, and draws and handles each control in the same immediate-mode pass. The cursor lives
 * in a Frame. Each nested section (row, column, box, scroll view) pushes the current Frame, works
 * on a changed copy, and on its End call restores the parent and moves it past what was laid out.
 * Begin must open every pass, and every Begin call needs its matching End, closed in reverse
 * order. Boxes and scroll views know their size only after their contents are laid out, so they
 * keep measurements in static dictionaries and use the value from an earlier pass. Their keys come
 * from the owner and a call counter, so the sequence of keyed calls must stay the same from pass
 * to pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Flow layout: items are placed top-down automatically, no more Rect maths.
///   BeginBox/EndBox   framed section with indented content
///   Label/Header      text lines
///   Button/Toggle/Toolbar...   clickable controls
///   BeginHorizontal   items side by side instead of stacked
///   Slider/TextField  single-line inputs
///   BeginScroll       scrollable viewport (mouse wheel, clipped)
/// Coordinates are owned by EvrivikLayout, never passed in.
/// </summary>
internal class EvrivikLayout
{
    private readonly Stack<Frame> _frames = new();
    private readonly Stack<float> _columnTops = new();
    private readonly Stack<(string Key, float Top)> _boxKeys = new();
    private readonly Stack<(string Key, float Height)> _scrollKeys = new();
    /// <summary>
    /// Frame is a struct, so pushing it stores a copy, and changes made inside a section never
    /// reach the saved parent.
    /// </summary>
    private Frame _f;
    /// <summary>
    /// Prefix of every generated key, also passed to NoteClick; instances with different owners
    /// keep separate box and scroll state in the shared dictionaries.
    /// </summary>
    private int _owner;
    private int _counter;

    public float Bottom => _f.Y;
    /// <summary>
    /// Inside a row this is the width left to the right. With a 300 px frame and two 100 px items
    /// placed, RowX is X + 208 and 92 px remain.
    /// </summary>
    public float Width => _f.Horizontal ? _f.Width - (_f.RowX - _f.X) : _f.Width;

    public void Begin(Rect area, int owner = 0)
    {
        _frames.Clear();
        _owner = owner;
        _counter = 0;
        _f = new Frame { X = area.x, Y = area.y, Width = area.width };
    }

    public void End()
    {
        if (_f.Horizontal)
            EndHorizontal();
    }

    /// <summary>
    /// Keys run "owner:0", "owner:1" and so on in call order, and Begin resets them.
    /// </summary>
    private string NextKey() => _owner + ":" + (_counter++);

    // ---------------------------------------------------------- layout

    private Rect Next(float width, float height)
    {
        if (_f.Horizontal)
        {
            var w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
            var r = new Rect(_f.RowX, _f.Y, w, height);
            _f.RowX += w + 4f;
            _f.RowHeight = Math.Max(_f.RowHeight, height);
            return r;
        }
        else
        {
            var r = new Rect(_f.X, _f.Y, width < 0 ? _f.Width : width, height);
            _f.Y += height + 4f;
            return r;
        }
    }

    public void Space(float height = 8)
    {
        if (_f.Horizontal)
            _f.RowX += height;
        else
            _f.Y += height;
    }

    public void BeginHorizontal()
    {
        _frames.Push(_f);
        _f.Horizontal = true;
        _f.RowX = _f.X;
        _f.RowHeight = 0;
    }

    public void EndHorizontal()
    {
        var rowHeight = _f.RowHeight;
        // The restored copy still has the Y from before the row, so it moves down by the tallest
        // item plus the gap.
        _f = _frames.Pop();
        _f.Y += rowHeight + 4f;
    }

    /// <summary>
    /// Vertical column inside a horizontal row: its height is driven by its
    /// own content, but the row advances by the widest column only. Use it for
    /// mixing heading + expanding list + a fixed row in one cell, e.g. a
    /// folder browser inside a card.
    /// </summary>
    public void BeginColumn(float width = -1)
    {
        var w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
        _frames.Push(_f);
        _columnTops.Push(_f.Y);
        _f = new Frame { X = _f.RowX, Y = _f.Y, Width = w };
    }

    public void EndColumn()
    {
        // The height includes the gap after the column's last item. A column starting at Y = 50
        // with two 22 px rows ends at 102, giving 52. The parent row then advances by the column's
        // width plus 4 and takes this height if it is the tallest.
        var height = _f.Y - _columnTops.Pop();
        var width = _f.Width;
        _f = _frames.Pop();
        _f.RowX += width + 4f;
        _f.RowHeight = Math.Max(_f.RowHeight, height);
    }

    // ---------------------------------------------------------- boxes

    private static readonly Dictionary<string, float> BoxHeights = new();

    /// <summary>
    /// The frame is drawn before its contents, using the height EndBox measured on an earlier pass,
    /// so a box's first pass draws no frame.
    /// </summary>
    public void BeginBox()
    {
        var key = NextKey();
        BoxHeights.TryGetValue(key, out var height);
        var pad = EvrivikGui.Themed ? 10f : 6;
        var top = EvrivikGui.Themed ? 8f : 4;
        if (height > 0)
        {
            if (EvrivikGui.Themed)
                EvrivikGui.DrawSection(new Rect(_f.X, _f.Y, _f.Width, height));
            else
                GUI.Box(new Rect(_f.X, _f.Y, _f.Width, height), "");
        }
        _frames.Push(_f);
        _f.X += pad;
        _f.Width -= 2 * pad;
        _f.Y += top;
        _boxKeys.Push((key, _f.Y - top));
    }

    public void EndBox()
    {
        var (key, boxTop) = _boxKeys.Pop();
        var end = _f.Y + (EvrivikGui.Themed ? 4 : 0);
        _f = _frames.Pop();
        // An unthemed box at Y = 100 whose content ends at Y = 160 stores a height of 62, and the
        // parent continues at 166.
        BoxHeights[key] = end - boxTop + 2;
        _f.Y = end + 2 + 4f;
    }

    // ---------------------------------------------------------- controls

    public void Label(string text, float width = -1) =>
        GUI.Label(Next(width, text.Contains("\n") ? EvrivikGui.TextHeight(text) : EvrivikGui.Row), text, EvrivikGui.Label);

    public void Header(string text, string hint = null)
    {
        GUI.Label(Next(-1, 28), "<size=17><b>" + text + "</b></size>", EvrivikGui.Label);
        if (hint != null)
            Label($"<color=#{(EvrivikGui.Themed ? "AEB8C8" : "999999")}>{hint}</color>");
    }

    /// <summary>
    /// A click counts on press, not release, and only while GUI.enabled is set and the pointer is
    /// inside the rect. The event is marked used so a later control in the same pass does not act
    /// on it as well.
    /// </summary>
    private bool Clicked(Rect rect)
    {
        if (!GUI.enabled)
            return false;
        var e = Event.current;
        if (e == null || e.type != EventType.MouseDown || !EvrivikGui.Contains(rect, e.mousePosition))
            return false;
        EvrivikGui.NoteClick(_owner, e.mousePosition);
        EvrivikGui.Use(e);
        return true;
    }

    /// <summary>Reserves a rectangle of a given size in the flow and returns it.</summary>
    public Rect Area(float width, float height) => Next(width, height);

    /// <summary>
    /// Clickable raw area (e.g. a color spectrum). Reports the click position
    /// relative to the rectangle, in GUI coordinates (y down).
    /// </summary>
    public bool AreaClick(Rect rect, out Vector2 local, out int button)
    {
        local = Vector2.zero;
        button = -1;
        var e = Event.current;
        if (!GUI.enabled || e == null || e.type != EventType.MouseDown || !EvrivikGui.Contains(rect, e.mousePosition))
            return false;
        local = new Vector2(e.mousePosition.x - rect.x, e.mousePosition.y - rect.y);
        try { button = e.button; } catch (Exception) { button = 0; }
        EvrivikGui.NoteClick(_owner, e.mousePosition);
        EvrivikGui.Use(e);
        return true;
    }

    public bool Button(string text, float width = -1, float height = 0)
    {
        if (height <= 0)
            height = EvrivikGui.Row;
        var rect = Next(width, height);
        var clicked = Clicked(rect);
        EvrivikGui.DrawButton(rect, text, false);
        return clicked;
    }

    public bool Toggle(bool value, string text, float width = -1)
    {
        var rect = Next(width, EvrivikGui.Row);
        // The flipped value is only returned; the caller must store it for the change to stick.
        if (Clicked(rect))
            value = !value;
        EvrivikGui.DrawCheck(rect, text, value);
        return value;
    }

    public bool ToggleButton(bool value, string text, float width = -1, float height = 0)
    {
        if (height <= 0)
            height = EvrivikGui.Row;
        var rect = Next(width, height);
        if (Clicked(rect))
            value = !value;
        EvrivikGui.DrawButton(rect, text, value);
        return value;
    }

    public int Toolbar(int selected, string[] labels, float width = -1, float height = 0)
    {
        if (height <= 0)
            height = EvrivikGui.Row;
        // The width is split evenly after the 4 px gaps: 300 px with three labels gives (300 - 8)
        // / 3 ≈ 97.3 px each.
        var w = ((width < 0 ? Width : width) - 4f * (labels.Length - 1)) / labels.Length;
        var horizontal = _f.Horizontal;
        if (!horizontal)
            BeginHorizontal();
        var result = selected;
        for (int i = 0; i < labels.Length; i++)
        {
            var rect = Next(w, height);
            if (Clicked(rect))
                result = i;
            EvrivikGui.DrawButton(rect, labels[i], i == result);
        }
        if (!horizontal)
            EndHorizontal();
        return result;
    }

    // ---------------------------------------------------------- inputs

    private static string _activeSlider;
    private static string _focusedField;

    public float Slider(float value, float min, float max, float width = -1)
    {
        var key = NextKey();
        var rect = Next(width, EvrivikGui.Row);
        var track = new Rect(rect.x, rect.y + rect.height / 2 - 3, rect.width, 6);
        // The value maps to 0..1, and a max not above min gives 0. The 12 px knob travels over the
        // track width minus its own width, so 5 in 0..10 on a 112 px track puts the knob 50 px in.
        var t = max > min ? Mathf.Clamp01((value - min) / (max - min)) : 0;
        var knob = new Rect(track.x + t * (track.width - 12), rect.y + 2, 12, rect.height - 4);
        if (EvrivikGui.Themed)
        {
            EvrivikGui.DrawField(track, false);
            EvrivikGui.DrawButton(knob, "", _activeSlider == key);
        }
        else
        {
            GUI.Box(track, "");
            GUI.Box(knob, "");
        }
        var e = Event.current;
        // Disabled GUI never grabs the slider, as it reports no clicks to buttons.
        if (GUI.enabled && e.type == EventType.MouseDown && EvrivikGui.Contains(rect, e.mousePosition))
        {
            _activeSlider = key;
            EvrivikGui.Use(e);
        }
        else if (e.type == EventType.MouseUp && _activeSlider == key)
        {
            _activeSlider = null;
            EvrivikGui.Use(e);
        }
        if (_activeSlider == key)
        {
            // While the slider is held, a press, a drag or an event already marked used moves the
            // value.
            var drag = e.type == EventType.MouseDrag || e.type == EventType.MouseDown
                || e.type == EventType.Used;
            if (drag)
            {
                // Clicks map over the knob's travel, centre to centre, so pressing the knob where
                // it stands keeps the value. Math.Max keeps a track of 12 px or less from dividing by zero.
                var pos = Mathf.Clamp01((e.mousePosition.x - track.x - 6) / Math.Max(1, track.width - 12));
                // With the track at x 0, width 112, and the pointer at 56: (56 - 6) / 100 = 0.5,
                // so a 0..10 range gives 5.
                value = min + pos * (max - min);
            }
        }
        return value;
    }

    public string TextField(string value, int maxLength, float width = -1)
    {
        var key = NextKey();
        var rect = Next(width, EvrivikGui.Row);
        var focused = _focusedField == key;
        var e = Event.current;
        if (e.type == EventType.MouseDown)
        {
            // Disabled GUI never takes the focus; any other click drops it.
            if (GUI.enabled && EvrivikGui.Contains(rect, e.mousePosition))
            {
                _focusedField = key;
                focused = true;
                EvrivikGui.Use(e);
            }
            else if (focused)
            {
                _focusedField = null;
                focused = false;
            }
        }
        value ??= "";
        if (focused && e.type == EventType.KeyDown)
        {
            if (e.keyCode == KeyCode.Backspace)
            {
                if (value.Length > 0)
                    value = value[..^1];
                EvrivikGui.Use(e);
            }
            else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Escape)
            {
                // Return, Enter and Escape only drop focus; the text typed so far is kept.
                _focusedField = null;
                EvrivikGui.Use(e);
            }
            else if (e.character != 0 && !char.IsControl(e.character))
            {
                if (value.Length < maxLength)
                    value += e.character;
                EvrivikGui.Use(e);
            }
        }
        // While focused, the caret shows for the first half of each second of real time.
        var caret = focused && Time.realtimeSinceStartup % 1f < 0.5f;
        if (EvrivikGui.Themed)
            EvrivikGui.DrawField(rect, focused);
        else
            GUI.Box(rect, "");
        GUI.Label(new Rect(rect.x + 6, rect.y, rect.width - 12, rect.height), value + (caret ? "|" : ""), EvrivikGui.Label);
        return value;
    }

    public static bool IsTyping => _focusedField != null;

    // ---------------------------------------------------------- scrolling

    private static readonly Dictionary<string, float> ScrollOffsets = new();
    /// <summary>
    /// EndScroll measures these heights and the next pass reads them, so the scroll limit and thumb
    /// lag one pass behind content changes.
    /// </summary>
    private static readonly Dictionary<string, float> ContentHeights = new();

    /// <summary>
    /// Scrollable viewport: anything laid out between BeginScroll and EndScroll
    /// is clipped to it and scrolled with the mouse wheel.
    /// </summary>
    public void BeginScroll(float height, string id = null)
    {
        var key = id ?? NextKey();
        var area = Next(-1, height);
        ScrollOffsets.TryGetValue(key, out var offset);
        ContentHeights.TryGetValue(key, out var contentHeight);
        var e = Event.current;
        if (e.type == EventType.ScrollWheel && EvrivikGui.Contains(area, e.mousePosition))
        {
            offset += e.delta.y * 20f;
            EvrivikGui.Use(e);
        }
        // Content 500 px tall in a 200 px view can scroll from 0 to 300; content that fits clamps
        // the offset to 0.
        offset = Mathf.Clamp(offset, 0, Math.Max(0, contentHeight - height));
        ScrollOffsets[key] = offset;
        if (contentHeight > height)
        {
            // The thumb is proportional with a 20 px minimum. A 200 px view of 500 px content
            // gives an 80 px thumb, which sits 60 px down at offset 150.
            var barH = Math.Max(20f, height * height / contentHeight);
            var barY = area.y + (height - barH) * (offset / (contentHeight - height));
            GUI.Box(new Rect(area.x + area.width - 6, barY, 6, barH), "", EvrivikGui.ScrollThumb);
        }
        // The group clips drawing and makes coordinates relative to the viewport, which is why the
        // inner frame starts at X 0 and Y -offset. The 8 px on the right are kept for the thumb.
        GUI.BeginGroup(new Rect(area.x, area.y, area.width - 8, height));
        _frames.Push(_f);
        _scrollKeys.Push((key, height));
        _f = new Frame { X = 0, Y = -offset, Width = area.width - 8 };
    }

    public void EndScroll()
    {
        var (key, _) = _scrollKeys.Pop();
        ScrollOffsets.TryGetValue(key, out var offset);
        // Content started at -offset, so adding the offset back gives its full height, trailing
        // gap included.
        ContentHeights[key] = _f.Y + offset;
        GUI.EndGroup();
        _f = _frames.Pop();
    }

    // ---------------------------------------------------------- state

    private struct Frame
    {
        public float X;
        public float Y;
        public float Width;
        public bool Horizontal;
        public float RowX;
        public float RowHeight;
    }
}
