// The start, a stand-in for the game, BepInEx's chainloader and Unity's player loop: it loads the
// plugin, runs a cat with two animated sprites, and takes its input from standard input, a
// command a line (frame [N], key NAME, click X Y, type TEXT, press KEYCODE).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using MelnoLix;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Start;

public static class Host
{
    // The cat's two frames, top row first: . transparent, o bordeaux outline, s suit, d its
    // darker shade, w white, n near-black.
    private static readonly string[][] Drawings =
    {
        new[] { "..oooo..", ".osssso.", "oswsswso", "osnssnso", "osssssso", "osddddso", ".oddddo.", "..o..o.." },
        new[] { "..oooo..", ".osssso.", "osssssso", "osnssnso", "osssssso", "osddddso", ".oddddo.", ".o....o." },
    };
    private static readonly Dictionary<char, Color> Palette = new()
    {
        ['.'] = new Color(0, 0, 0, 0),
        ['o'] = Colour("4A1020"),
        ['s'] = Colour(Plugin.Original),
        ['d'] = Colour("86303F"),
        ['w'] = Colour("FFFFFF"),
        ['n'] = Colour("101010"),
    };

    public static SpriteRenderer Cat { get; private set; }
    /// <summary>The sprites that the game's animation switches between.</summary>
    public static Sprite[] Frames { get; private set; }
    public static int FrameCount { get; private set; }

    private static Color Colour(string hex) => Plugin.TryParse(hex, out var c) ? c : throw new ArgumentException(hex);

    /// <summary>The game's cat, then the chainloader: each [BepInPlugin] class is created and loaded.</summary>
    public static void Start()
    {
        var atlas = new Texture2D(16, 8, TextureFormat.RGBA32, false) { name = "chat_atlas" };
        var pixels = new Color[16 * 8];
        for (int frame = 0; frame < 2; frame++)
            for (int row = 0; row < 8; row++)
                for (int x = 0; x < 8; x++)
                    pixels[(7 - row) * 16 + frame * 8 + x] = Palette[Drawings[frame][row][x]];
        atlas.SetPixels(pixels);
        atlas.Apply();
        Frames = Enumerable.Range(0, 2)
            .Select(i => Sprite.Create(atlas, new Rect(i * 8, 0, 8, 8), new Vector2(0.5f, 0), 16)).ToArray();
        var cat = new GameObject("Chat") { tag = "Player" };
        Cat = cat.AddComponent<SpriteRenderer>();
        FrameCount = 0;

        foreach (var type in typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            ((BasePlugin)Activator.CreateInstance(type)).Load();
    }

    /// <summary>
    /// One frame of the player loop: the game animates, then Update and LateUpdate, then OnGUI
    /// once for each input event and once to repaint.
    /// </summary>
    public static void Frame(params Event[] input)
    {
        if (FrameCount % 4 == 0)
            Cat.sprite = Frames[FrameCount / 4 % 2];
        FrameCount++;
        Call("Update");
        Call("LateUpdate");
        GUI.Drawn.Clear();
        foreach (var e in input.Append(new Event { type = EventType.Repaint }))
        {
            Event.current = e;
            Call("OnGUI");
        }
    }

    // Unity calls these by name, private or not.
    private static void Call(string method)
    {
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, null);
    }

    public static void Press(Key key)
    {
        Keyboard.current[key].wasPressedThisFrame = true;
        Frame();
        Keyboard.current[key].wasPressedThisFrame = false;
    }

    public static void Click(float x, float y) => Frame(
        new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) },
        new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y) });

    public static void Type(string text) =>
        Frame(text.Select(c => new Event { type = EventType.KeyDown, character = c }).ToArray());

    public static void Press(KeyCode key) => Frame(new Event { type = EventType.KeyDown, keyCode = key });

    /// <summary>The distinct colours of the sprite the cat shows, in hex (with alpha when not opaque).</summary>
    public static Dictionary<string, int> Colours()
    {
        var sprite = Cat.sprite;
        var pixels = sprite.texture.GetPixels();
        var r = sprite.rect;
        var colours = new Dictionary<string, int>();
        for (int y = (int)r.y; y < r.y + r.height; y++)
            for (int x = (int)r.x; x < r.x + r.width; x++)
            {
                var c = pixels[y * sprite.texture.width + x];
                var hex = Plugin.Hex(c) + (c.a < 1 ? Mathf.RoundToInt(c.a * 255).ToString("X2") : "");
                colours[hex] = colours.GetValueOrDefault(hex) + 1;
            }
        return colours;
    }

    public static void Main()
    {
        Start();
        Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            var rest = words.Length > 1 ? words[1] : "";
            Console.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "frame":
                    for (int i = int.TryParse(rest, out var n) ? n : 1; i > 0; i--)
                        Frame();
                    break;
                case "key" when Enum.TryParse<Key>(rest, out var key):
                    Press(key);
                    break;
                case "click" when rest.Split(' ') is [var x, var y] && float.TryParse(x, out var cx) && float.TryParse(y, out var cy):
                    Click(cx, cy);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "press" when Enum.TryParse<KeyCode>(rest, out var code):
                    Press(code);
                    break;
                default:
                    Console.WriteLine("commande inconnue : frame [N], key NAME, click X Y, type TEXT, press KEYCODE");
                    continue;
            }
            foreach (var (kind, rect, text) in GUI.Drawn)
                Console.WriteLine($"  {kind} {rect} {text}");
            Console.WriteLine("  chat : " + string.Join(", ", Colours().Select(c => $"{c.Key} x{c.Value}")));
        }
    }
}
