using System;
using System.Collections.Generic;
using LanteFen;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MelnoLix;

/// <summary>
/// Recolours the cat's sprites every frame and draws the colour window while it is open.
/// </summary>
public class SuitColorBehaviour : MonoBehaviour
{
    private const int SpectrumWidth = 48, SpectrumHeight = 16;

    /// <summary>The game's own sprite of each renderer, by the renderer's pointer.</summary>
    private readonly Dictionary<nint, Sprite> _sources = new();
    private readonly EvrivikLayout _layout = new();
    private Texture2D _spectrum;
    private string _typed = "";
    private bool _open;

    // IL2CPP creates injected types through this constructor.
    public SuitColorBehaviour(IntPtr pointer) : base(pointer) { }

    private void Update()
    {
        // While a field has focus the key is typed text, not a command.
        if (!EvrivikLayout.IsTyping && Keyboard.current?[Plugin.WindowKey.Value].wasPressedThisFrame == true)
            _open = !_open;
    }

    // The game has set its sprites for this frame by now.
    private void LateUpdate() => ShowColour();

    private void ShowColour()
    {
        Recolor.Refresh();
        var cat = GameObject.FindWithTag("Player");
        if (cat == null)
            return;
        foreach (var renderer in cat.GetComponentsInChildren<SpriteRenderer>())
        {
            var shown = renderer.sprite;
            if (shown != null && !Recolor.IsOurs(shown))
                _sources[renderer.Pointer] = shown;
            // A renderer that the game did not touch this frame keeps its source, so a new colour
            // reaches a sprite that is not animated too.
            if (_sources.TryGetValue(renderer.Pointer, out var source) && source != null)
                renderer.sprite = Recolor.IsOriginal ? source : Recolor.For(source);
        }
    }

    private void OnGUI()
    {
        if (!_open)
            return;
        var suit = Plugin.SuitColor.Value;
        var outline = Plugin.RecolorOutline.Value;
        _layout.Begin(new Rect(20, 20, 300, 0));
        _layout.BeginBox();
        _layout.Header(Plugin.Name, $"{Plugin.WindowKey.Value} : ouvrir ou fermer");

        var area = _layout.Area(-1, 96);
        GUI.DrawTexture(area, Spectrum());
        if (_layout.AreaClick(area, out var local, out _))
        {
            Plugin.TryParse(suit, out var current);
            Hsv.From(current, out _, out _, out var value);
            Plugin.SuitColor.Value = Plugin.Hex(Hsv.To(local.x / area.width, 1 - local.y / area.height, value, 1));
        }

        // The field shows the setting until somebody types in it, and sets it only once the text
        // is a colour.
        var text = _layout.TextField(EvrivikLayout.IsTyping ? _typed : Plugin.SuitColor.Value, 7);
        if (EvrivikLayout.IsTyping && text != _typed && Plugin.TryParse(text, out var typed))
            Plugin.SuitColor.Value = Plugin.Hex(typed);
        _typed = text;

        var recolorOutline = _layout.Toggle(outline, "Teinter aussi le contour");
        if (recolorOutline != outline)
            Plugin.RecolorOutline.Value = recolorOutline;
        if (_layout.Button("Couleur d'origine"))
            Plugin.SuitColor.Value = Plugin.Original;
        if (Recolor.Broken)
            _layout.Label("Recoloration impossible : couleurs d'origine gardées.");
        _layout.EndBox();
        _layout.End();

        // The cat changes at once, not only at the next frame.
        if (suit != Plugin.SuitColor.Value || outline != Plugin.RecolorOutline.Value)
            ShowColour();
    }

    /// <summary>Hue from left to right, saturation from the bottom up, at full value.</summary>
    private Texture2D Spectrum()
    {
        if (_spectrum != null)
            return _spectrum;
        var pixels = new Color[SpectrumWidth * SpectrumHeight];
        for (int y = 0; y < SpectrumHeight; y++)
            for (int x = 0; x < SpectrumWidth; x++)
                pixels[y * SpectrumWidth + x] = Hsv.To((float)x / SpectrumWidth, (float)y / (SpectrumHeight - 1), 1, 1);
        _spectrum = new Texture2D(SpectrumWidth, SpectrumHeight, TextureFormat.RGBA32, false)
        {
            name = "Spectre",
            hideFlags = HideFlags.HideAndDontSave,
        };
        _spectrum.SetPixels(pixels);
        _spectrum.Apply();
        return _spectrum;
    }
}
