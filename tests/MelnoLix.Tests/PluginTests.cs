/*
 * Runs the whole plugin through Host. Every test starts the same way: each GameObject is
 * destroyed, the config file is deleted, Recolor.Broken is cleared, the GUI switches are reset and
 * Console output is captured, then Host.Start runs one frame. Tests then set config values or send
 * keys, clicks and typing through Host. They check the pixel counts by hex colour from
 * Host.Colours, the cat's sprite, GUI.Drawn and the config file text. Plugin.SuitColor and
 * Plugin.RecolorOutline are static, so each test depends on this reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Start;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MelnoLix.Tests;

/// <summary>The plugin as the start loads and runs it: chainloader, game and player loop.</summary>
public class PluginTests
{
    /// <summary>
    /// Relative to the working directory, at BepInEx/config/&lt;Guid&gt;.cfg.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
    private readonly StringWriter _log = new();

    public PluginTests()
    {
        // Clears earlier tests' objects so the load test finds a single SuitColorBehaviour.
        foreach (var gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
            UnityEngine.Object.Destroy(gameObject);
        // Deleted so that Bind writes the defaults rather than values left by a previous test.
        if (File.Exists(ConfigPath))
            File.Delete(ConfigPath);
        Recolor.Broken = false;
        // The layout's tests change these static switches; the window is drawn as the game has it.
        GUI.enabled = true;
        LanteFen.EvrivikGui.Themed = true;
        Console.SetOut(_log);
        Host.Start();
        Host.Frame();
    }

    private static void ClickOn(string text)
    {
        // First throws if nothing was drawn with exactly this text.
        var rect = GUI.Drawn.First(d => d.Text == text).Rect;
        Host.Click(rect.x + rect.width / 2, rect.y + rect.height / 2);
    }

    [Fact]
    public void Load_binds_the_settings_in_the_config_file_and_logs()
    {
        // C04462 is the default suit colour, logged at load.
        Assert.Contains("chargé (couleur C04462)", _log.ToString());
        var config = File.ReadAllText(ConfigPath);
        Assert.Contains("Suit = C04462", config);
        Assert.Contains("RecolorOutline = True", config);
        Assert.Contains("Key = F10", config);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SuitColorBehaviour>());
    }

    [Fact]
    public void The_suit_takes_the_setting_and_the_outline_follows_its_setting()
    {
        Plugin.SuitColor.Value = "3366CC";
        Plugin.RecolorOutline.Value = false;
        Host.Frame();
        var colours = Host.Colours();
        Assert.Equal(20, colours["3366CC"]);
        // The darker shade 86303F keeps its ratio to the suit: 8E / CC as 86 / C0.
        Assert.Equal(8, colours["24488E"]);
        // With the outline off, 4A1020 pixels are kept as they are.
        Assert.Equal(18, colours["4A1020"]);
        Assert.Equal(2, colours["FFFFFF"]);
        Assert.Equal(2, colours["101010"]);
        // Eight digits include alpha: these 14 pixels are fully transparent.
        Assert.Equal(14, colours["00000000"]);

        Plugin.RecolorOutline.Value = true;
        Host.Frame();
        // With the outline on, no 4A1020 pixel is left.
        Assert.False(Host.Colours().ContainsKey("4A1020"));

        Plugin.SuitColor.Value = Plugin.Original;
        Host.Frame();
        // Going back to Original gives the source frame object itself, not a recoloured copy.
        Assert.Same(Host.Frames[0], Host.Cat.sprite);
    }

    [Fact]
    public void The_key_opens_the_window_whose_controls_change_the_setting_and_the_cat()
    {
        Host.Press(Key.F10);
        var spectrum = GUI.Drawn.Single(d => d.Text == "Spectre").Rect;
        // A third of the way along is green; the top is full saturation; the value stays C0.
        Host.Click(spectrum.x + spectrum.width / 3, spectrum.y);
        // Hue 1/3 with saturation 1 and value C0 gives 00C000.
        Assert.Equal("00C000", Plugin.SuitColor.Value);
        Assert.Contains("00C000", Host.Colours().Keys);

        ClickOn("00C000");
        // With the hex field focused, F10 does not close the window, as the next assertion shows.
        Host.Press(Key.F10);
        Assert.Contains(GUI.Drawn, d => d.Text == "Spectre");
        for (int i = 0; i < 6; i++)
            Host.Press(KeyCode.Backspace);
        Host.Type("3366CG");
        // Typing "3366CG", which is not six hex digits, leaves the setting unchanged.
        Assert.Equal("00C000", Plugin.SuitColor.Value);
        Host.Press(KeyCode.Backspace);
        Host.Type("C");
        Host.Press(KeyCode.Return);
        // Return commits the text once it is valid, and the Value setter saves the file.
        Assert.Equal("3366CC", Plugin.SuitColor.Value);
        Assert.Contains("3366CC", Host.Colours().Keys);
        Assert.Contains("Suit = 3366CC", File.ReadAllText(ConfigPath));

        ClickOn("Teinter aussi le contour");
        Assert.False(Plugin.RecolorOutline.Value);
        Assert.Contains("4A1020", Host.Colours().Keys);

        ClickOn("Couleur d'origine");
        Assert.Equal(Plugin.Original, Plugin.SuitColor.Value);
        Assert.Contains(Host.Cat.sprite, Host.Frames);

        Host.Press(Key.F10);
        // A closed window draws nothing.
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void A_failed_readback_is_logged_once_and_the_source_is_kept()
    {
        // A rect at 100,100 on the first frame's texture makes the readback fail.
        var outside = Sprite.Create(Host.Frames[0].texture, new Rect(100, 100, 8, 8), new Vector2(0.5f, 0), 16);
        Host.Cat.sprite = outside;
        Plugin.SuitColor.Value = "3366CC";
        Host.Frame();
        Host.Press(Key.F10);
        Assert.True(Recolor.Broken);
        Assert.Same(outside, Host.Cat.sprite);
        // Logged only once, although both the frame and the window ran afterwards.
        Assert.Single(Regex.Matches(_log.ToString(), "Recoloration impossible"));
        Assert.Contains(GUI.Drawn, d => d.Text.StartsWith("Recoloration impossible"));
    }

    [Fact]
    public void Hex_text_is_six_hex_digits_and_channels_are_rounded()
    {
        // Spaces and '#' are trimmed and lower case is accepted; Hex writes upper case.
        Assert.True(Plugin.TryParse(" #c04462 ", out var colour));
        Assert.Equal("C04462", Plugin.Hex(colour));
        Assert.False(Plugin.TryParse("C0446", out colour));
        // A failed parse gives white.
        Assert.Equal(Color.white, colour);
        Assert.False(Plugin.TryParse("C0446G", out _));
        // 0.5 × 255 = 127.5 rounds to 128 (80), and 0.003 × 255 = 0.765 rounds to 1 (01).
        Assert.Equal("FF8001", Plugin.Hex(new Color(1, 0.5f, 0.003f)));
    }

    [Fact]
    public void Hsv_goes_from_and_back_to_a_colour_and_wraps_the_hue()
    {
        Plugin.TryParse("C04462", out var colour);
        Hsv.From(colour, out var h, out var s, out var v);
        Assert.Equal("C04462", Plugin.Hex(Hsv.To(h, s, v, 1)));
        // Hue −0.25 wraps to 0.75, which is violet: 80, 00, FF.
        Assert.Equal("8000FF", Plugin.Hex(Hsv.To(-0.25f, 1, 1, 1)));
        // Hue 1 wraps to 0, which is red.
        Assert.Equal("FF0000", Plugin.Hex(Hsv.To(1, 1, 1, 1)));
    }
}
