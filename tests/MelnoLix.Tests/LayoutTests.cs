/*
 * Drives EvrivikLayout one GUI event at a time. Run sets Event.current and clears the GUI's Drawn
 * record, then brackets the draw callback with Begin and End, starting at (10, 10) with a width of
 * 300. The same _layout lives across all the Run calls of a test, so measured sizes, focus and
 * drags carry from one event to the next. GUI.enabled, Themed and Event.current are static, which
 * is why the assembly turns off parallel tests and the constructor resets the switches.
 */
using System;
using LanteFen;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoLix.Tests;

/// <summary>EvrivikLayout as a window calls it, once for each GUI event, on the stand-in GUI.</summary>
public class LayoutTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so layout state is shared only within one test.
    /// </summary>
    private readonly EvrivikLayout _layout = new();

    public LayoutTests()
    {
        GUI.enabled = true;
        EvrivikGui.Themed = true;
    }

    private void Run(Event e, Action draw, int owner = 0)
    {
        Event.current = e;
        // Cleared so that each assertion sees only this event's drawing.
        GUI.Drawn.Clear();
        _layout.Begin(new Rect(10, 10, 300, 0), owner);
        draw();
        _layout.End();
    }

    private static Event Repaint => new() { type = EventType.Repaint };
    private static Event Mouse(EventType type, float x, float y) => new() { type = type, mousePosition = new Vector2(x, y) };
    /// <summary>
    /// Keys without a character default to '\0'.
    /// </summary>
    private static Event Key(KeyCode key, char c = '\0') => new() { type = EventType.KeyDown, keyCode = key, character = c };

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_box_is_measured_on_one_frame_and_drawn_on_the_next(bool themed)
    {
        EvrivikGui.Themed = themed;
        void Draw()
        {
            _layout.BeginBox();
            _layout.Label("texte");
            _layout.EndBox();
        }
        Run(Repaint, Draw, themed ? 1 : 2);
        // On the first pass the box's height is unknown, so only the label is drawn.
        Assert.Single(GUI.Drawn);
        Run(Repaint, Draw, themed ? 1 : 2);
        var (kind, rect, _) = GUI.Drawn[0];
        Assert.Equal(themed ? "Texture" : "Box", kind);
        // Top inset, the label and its gap, the bottom inset and 2 px.
        Assert.Equal((themed ? 8 + 4 : 4) + EvrivikGui.Row + 4 + 2, rect.height);
        // A 4 px gap follows the box. Themed, that is 10 + 40 + 4 = 54.
        Assert.Equal(10 + rect.height + 4, _layout.Bottom);
    }

    [Fact]
    public void A_row_advances_by_its_tallest_item_and_a_column_by_its_content()
    {
        Rect inColumn = default, after = default;
        Run(Repaint, () =>
        {
            _layout.BeginHorizontal();
            _layout.Area(50, 30);
            _layout.BeginColumn(100);
            inColumn = _layout.Area(-1, 20);
            _layout.Area(-1, 20);
            _layout.EndColumn();
            after = _layout.Area(40, 10);
            _layout.EndHorizontal();
        });
        // x 64 is 10 + 50 + 4 gap; the next item starts at 64 + 100 + 4 = 168.
        Assert.Equal(new Rect(64, 10, 100, 20), inColumn);
        Assert.Equal(168, after.x);
        // The column's two 20 px areas, each with a 4 px gap, give 48, taller than the 30 px area;
        // 4 more follow the row.
        Assert.Equal(10 + 48 + 4, _layout.Bottom);
    }

    [Fact]
    public void A_click_selects_a_toolbar_button_unless_the_gui_is_disabled()
    {
        var labels = new[] { "un", "deux", "trois" };
        var result = 0;
        // Three buttons share 300 px from x 10, so they span 10–110, 110–210 and 210–310, and x
        // 250 hits index 2.
        var click = Mouse(EventType.MouseDown, 250, 15);
        Run(click, () => result = _layout.Toolbar(0, labels));
        Assert.Equal(2, result);
        Assert.Equal(EventType.Used, click.type);

        GUI.enabled = false;
        click = Mouse(EventType.MouseDown, 250, 15);
        Run(click, () => result = _layout.Toolbar(0, labels));
        // Disabled, the click leaves the value at 0 and does not consume the event.
        Assert.Equal(0, result);
        Assert.Equal(EventType.MouseDown, click.type);
    }

    [Fact]
    public void A_text_field_takes_characters_up_to_its_length_until_return()
    {
        var text = "ab";
        void Field() => text = _layout.TextField(text, 3);
        GUI.enabled = false;
        Run(Mouse(EventType.MouseDown, 20, 15), Field);
        Assert.False(EvrivikLayout.IsTyping);
        GUI.enabled = true;
        Run(Mouse(EventType.MouseDown, 20, 15), Field);
        Assert.True(EvrivikLayout.IsTyping);
        Run(Key(KeyCode.None, 'c'), Field);
        Run(Key(KeyCode.None, 'd'), Field);
        // 'd' is dropped because the limit is 3 characters.
        Assert.Equal("abc", text);
        Run(Key(KeyCode.Backspace), Field);
        Assert.Equal("ab", text);
        Run(Key(KeyCode.Return), Field);
        Assert.False(EvrivikLayout.IsTyping);
        Run(Key(KeyCode.None, 'e'), Field);
        // After Return the field has no focus, so typing is ignored.
        Assert.Equal("ab", text);
    }

    [Fact]
    public void A_slider_follows_a_drag_until_the_mouse_is_released()
    {
        var value = 0f;
        void Slider() => value = _layout.Slider(value, 0, 10);
        GUI.enabled = false;
        Run(Mouse(EventType.MouseDown, 160, 15), Slider);
        Assert.Equal(0, value);
        GUI.enabled = true;
        Run(Mouse(EventType.MouseDown, 10, 15), Slider);
        Run(Mouse(EventType.MouseDrag, 160, 15), Slider);
        // At x 160, halfway across the 300 px from x 10, the value is 5 of 0..10.
        Assert.Equal(5, value, 3);
        Run(Mouse(EventType.MouseUp, 160, 15), Slider);
        // Released, the drag to 310 (which would give 10) has no effect.
        Run(Mouse(EventType.MouseDrag, 310, 15), Slider);
        Assert.Equal(5, value, 3);
    }

    [Fact]
    public void A_scroll_offset_stays_between_zero_and_the_content_less_the_view()
    {
        Rect content = default;
        void Scroll()
        {
            _layout.BeginScroll(100);
            // The content is 296 tall plus a 4 px gap, 300 in all, so the offset is capped at 300
            // − 100 = 200, and one wheel step of 50 already reaches it.
            content = _layout.Area(-1, 296);
            _layout.EndScroll();
        }
        // This Repaint pass measures the content so that the scroll has a limit.
        Run(Repaint, Scroll, 3);
        Run(new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(50, 50), delta = new Vector2(0, 50) }, Scroll, 3);
        Assert.Equal(-200, content.y);
        Run(new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(50, 50), delta = new Vector2(0, -50) }, Scroll, 3);
        Assert.Equal(0, content.y);
    }
}
