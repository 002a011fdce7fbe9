/*
 * Converts colours between RGB and HSV with every component in 0..1; Recolor reads pixels with
 * From and rebuilds them with To, carrying alpha through unchanged.
 */
using System;
using UnityEngine;

namespace MelnoLix;

internal static class Hsv
{
    /// <summary>Hue in [0,1], saturation and value in [0,1].</summary>
    public static void From(Color c, out float h, out float s, out float v)
    {
        float max = Math.Max(c.r, Math.Max(c.g, c.b));
        float min = Math.Min(c.r, Math.Min(c.g, c.b));
        float d = max - min;
        v = max;
        s = max <= 0 ? 0 : d / max;
        if (d <= 0)
            h = 0;
        else if (max == c.r)
            h = (((c.g - c.b) / d) % 6 + 6) % 6 / 6f;
        else if (max == c.g)
            h = ((c.b - c.r) / d + 2) / 6f;
        else
            h = ((c.r - c.g) / d + 4) / 6f;
    }

    public static Color To(float h, float s, float v, float a)
    {
        // Any hue wraps into 0..1 and then becomes a sextant: -0.25 gives 0.75, then 4.5, so i = 4
        // and f = 0.5.
        h = ((h % 1) + 1) % 1 * 6;
        int i = (int)h;
        float f = h - i;
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, a);
            case 1: return new Color(q, v, p, a);
            case 2: return new Color(p, v, t, a);
            case 3: return new Color(p, q, v, a);
            case 4: return new Color(t, p, v, a);
            default: return new Color(v, p, q, a);
        }
    }
}
