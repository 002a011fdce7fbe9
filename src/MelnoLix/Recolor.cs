/*
 * Makes recoloured copies of sprites. Each source sprite's pixels are read from its atlas, reddish
 * pixels are moved to the configured hue, and their saturation and value are scaled by the ratio
 * of the configured colour to the original. The result becomes a new standalone texture and
 * sprite. Refresh must run before For to set the factors; it rebuilds them and discards cached
 * sprites only when a setting changed. Once any build throws, Broken stays set and For hands back
 * sources unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelnoLix;

internal static class Recolor
{
    /// <summary>Destination hue, then saturation and value scale factors.</summary>
    private static float _h, _sFactor, _vFactor;
    /// <summary>
    /// Holds the settings seen by the last Refresh, as the colour string followed by the outline
    /// flag; an unchanged key makes Refresh return early.
    /// </summary>
    private static string _key;
    /// <summary>The readback failed, original colors are used from now on.</summary>
    public static bool Broken;

    private static readonly Dictionary<nint, Sprite> Cache = new();
    private static readonly HashSet<nint> Ours = new();
    /// <summary>
    /// Atlas pixels depend only on the source texture, so Refresh never clears this.
    /// </summary>
    private static readonly Dictionary<nint, Color[]> Atlases = new();

    public static bool IsOriginal => string.Equals(
        Plugin.SuitColor.Value.Trim().TrimStart('#'), Plugin.Original,
        StringComparison.OrdinalIgnoreCase);

    public static void Refresh()
    {
        var key = Plugin.SuitColor.Value + Plugin.RecolorOutline.Value;
        if (key == _key)
            return;
        _key = key;
        // Generated sprites and textures are flagged HideAndDontSave, so they are destroyed here
        // explicitly before being rebuilt in the new colour.
        foreach (var sprite in Cache.Values)
            if (sprite != null)
            {
                UnityEngine.Object.Destroy(sprite.texture);
                UnityEngine.Object.Destroy(sprite);
            }
        Cache.Clear();
        Ours.Clear();
        // An unparseable setting leaves dest white, with saturation 0 and value 1.
        Plugin.TryParse(Plugin.SuitColor.Value, out var dest);
        Plugin.TryParse(Plugin.Original, out var src);
        Hsv.From(dest, out _h, out var sDest, out var vDest);
        Hsv.From(src, out _, out var sSrc, out var vSrc);
        // A destination saturation half the original's halves each recoloured pixel's saturation,
        // so 0.8 becomes 0.4.
        _sFactor = sDest / sSrc;
        _vFactor = vDest / vSrc;
    }

    /// <summary>Recoloured sprites are recognised by identity.</summary>
    public static bool IsOurs(Sprite sprite) => sprite != null && Ours.Contains(sprite.Pointer);

    public static Sprite For(Sprite source)
    {
        if (source == null || Broken)
            return source;
        // A destroyed sprite compares equal to null, so its entry is rebuilt.
        if (Cache.TryGetValue(source.Pointer, out var cached) && cached != null)
            return cached;
        try
        {
            var sprite = Build(source);
            Cache[source.Pointer] = sprite;
            Ours.Add(sprite.Pointer);
            return sprite;
        }
        catch (Exception e)
        {
            Broken = true;
            Plugin.Logger.LogError($"Recoloration impossible, couleur d'origine gardée : {e}");
            return source;
        }
    }

    private static Sprite Build(Sprite source)
    {
        var atlas = source.texture;
        var atlasPixels = Pixels(atlas);
        var r = source.rect;
        int ox = (int)r.x, oy = (int)r.y;
        int w = (int)r.width, h = (int)r.height;
        var pixels = new Color[w * h];
        // The sprite rect is in atlas pixels and GetPixels rows run bottom-up, so (oy + y) * width
        // + ox + x reads the matching atlas pixel.
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                pixels[y * w + x] = Shift(atlasPixels[(oy + y) * atlas.width + ox + x]);
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.SetPixels(pixels);
        texture.Apply(updateMipmaps: false);
        texture.hideFlags = HideFlags.HideAndDontSave;
        // The pivot is converted from pixels to 0..1, so (16, 8) in a 32 × 16 sprite gives (0.5,
        // 0.5).
        var pivot = new Vector2(source.pivot.x / w, source.pivot.y / h);
        var sprite = Sprite.Create(texture, new Rect(0, 0, w, h), pivot, source.pixelsPerUnit);
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    /// <summary>CPU readback of the whole atlas through a render texture (works on read-only textures).</summary>
    private static Color[] Pixels(Texture2D atlas)
    {
        if (Atlases.TryGetValue(atlas.Pointer, out var cached))
            return cached;
        int w = atlas.width, h = atlas.height;
        var rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        var previous = RenderTexture.active;
        Graphics.Blit(atlas, rt);
        RenderTexture.active = rt;
        var readable = new Texture2D(w, h, TextureFormat.RGBA32, false);
        readable.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        readable.Apply(updateMipmaps: false);
        RenderTexture.active = previous;
        rt.Release();
        UnityEngine.Object.Destroy(rt);
        var pixels = readable.GetPixels();
        var result = new Color[pixels.Length];
        for (int i = 0; i < result.Length; i++)
            result[i] = pixels[i];
        UnityEngine.Object.Destroy(readable);
        Atlases[atlas.Pointer] = result;
        Plugin.Logger.LogInfo($"Atlas du chat lu : {atlas.name} ({w} x {h})");
        return result;
    }

    /// <summary>
    /// Scales saturation and value (shading), sets the hue to the chosen one.
    /// Only reddish pixels are changed; the dark outline (low value) is left
    /// alone unless RecolorOutline is enabled.
    /// </summary>
    private static Color Shift(Color c)
    {
        if (c.a <= 0)
            return c;
        Hsv.From(c, out var hue, out var sat, out var val);
        bool red = hue >= 0.8888889f || hue <= 0.055555556f;
        bool outline = val < 0.3f;
        // Pixels stay unchanged if they are outside the red band, greyish below 0.25 saturation,
        // or darker than 0.12 value. Outline pixels, from 0.12 up to 0.3 value, change only when
        // RecolorOutline is on.
        if (!red || sat < 0.25f || val < 0.12f || (!Plugin.RecolorOutline.Value && outline))
            return c;
        return Hsv.To(_h, Mathf.Clamp01(sat * _sFactor), Mathf.Clamp01(val * _vFactor), c.a);
    }
}
