// Stand-in for Unity's engine (UnityEngine), not the real one: only the members that the plugin
// calls, doing the real work on the CPU (pixels are really copied, objects really destroyed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine;

public class Object
{
    private static long _nextPointer;
    private static readonly List<Object> Live = new();
    private bool _destroyed;

    /// <summary>IL2CPP objects wrap a native pointer; each stand-in object gets a distinct one.</summary>
    public IntPtr Pointer { get; }
    public string name { get; set; } = "";
    public HideFlags hideFlags { get; set; }

    public Object() : this(NextPointer()) { }

    public Object(IntPtr pointer)
    {
        Pointer = pointer;
        Live.Add(this);
    }

    public static IntPtr NextPointer() => (IntPtr)(++_nextPointer);

    /// <summary>
    /// Destruction is immediate here, components first; Unity destroys at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
            foreach (var component in go.Components)
                Destroy(component);
        if (obj is not null)
            obj._destroyed = true;
        Live.Remove(obj);
    }

    public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

    // As in Unity, a destroyed object compares equal to null.
    private static bool Alive(Object obj) => obj is { _destroyed: false };

    public static bool operator ==(Object a, Object b) =>
        Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);
    public override int GetHashCode() => Pointer.GetHashCode();
}

public enum HideFlags { None, HideAndDontSave = 61 }
public enum TextureFormat { RGBA32 = 4 }
public enum FilterMode { Point, Bilinear }
public enum TextureWrapMode { Repeat, Clamp }
public enum RenderTextureFormat { ARGB32 }
public enum RenderTextureReadWrite { Default, Linear, sRGB }

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new(1, 1, 1);
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => default;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public override string ToString() => $"({x:0.#}, {y:0.#}, {width:0.#}, {height:0.#})";
}

public static class Mathf
{
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Clamp01(float value) => Clamp(value, 0, 1);
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Time
{
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
}

/// <summary>Pixels run row by row from the bottom, as in Unity.</summary>
public class Texture : Object
{
    internal Color[] Pixels;
    public int width { get; }
    public int height { get; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }

    protected Texture(int width, int height)
    {
        this.width = width;
        this.height = height;
        Pixels = new Color[width * height];
    }
}

public class Texture2D : Texture
{
    /// <summary>
    /// format and mipChain are ignored and pixels stay float colours, so they are not rounded to 8
    /// bits as an RGBA32 texture in Unity would store them.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

    public Color[] GetPixels() => (Color[])Pixels.Clone();

    public void SetPixels(Color[] colors)
    {
        if (colors.Length != Pixels.Length)
            throw new ArgumentException("SetPixels: wrong number of pixels");
        colors.CopyTo(Pixels, 0);
    }

    /// <summary>
    /// Does nothing here, since pixels already live in the array; in Unity, Apply uploads them to
    /// the GPU.
    /// </summary>
    public void Apply(bool updateMipmaps = true) { }

    public void ReadPixels(Rect source, int destX, int destY)
    {
        var rt = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels: no active RenderTexture");
        for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
                Pixels[(destY + y) * width + destX + x] = rt.Pixels[((int)source.y + y) * rt.width + (int)source.x + x];
    }
}

public class RenderTexture : Texture
{
    public static RenderTexture active { get; set; }

    public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        : base(width, height) { }

    public void Release() { }
}

public static class Graphics
{
    /// <summary>Copies the source into the target, scaled to its size by nearest pixel.</summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
        // The source's filterMode is not used; Unity's Blit samples according to it.
        for (int y = 0; y < dest.height; y++)
            for (int x = 0; x < dest.width; x++)
                dest.Pixels[y * dest.width + x] =
                    source.Pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    /// <summary>In pixels from the rect's bottom left corner.</summary>
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }

    /// <summary>Takes the pivot normalised to the rect, as Unity does.</summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new()
    {
        texture = texture,
        rect = rect,
        pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
        pixelsPerUnit = pixelsPerUnit,
    };
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();
    public string tag { get; set; } = "Untagged";

    public GameObject(string name) => this.name = name;

    /// <summary>
    /// Any tag is accepted and one with no match gives null; Unity throws for a tag that is not
    /// defined.
    /// </summary>
    public static GameObject FindWithTag(string tag) => FindObjectsOfType<GameObject>().FirstOrDefault(g => g.tag == tag);

    /// <summary>Components are made through their IntPtr constructor, as IL2CPP-injected types are.</summary>
    public T AddComponent<T>() where T : Component
    {
        var component = (T)Activator.CreateInstance(typeof(T), NextPointer());
        component.gameObject = this;
        Components.Add(component);
        return component;
    }

    /// <summary>The stand-in has no hierarchy of objects, so the children are the object itself.</summary>
    public T[] GetComponentsInChildren<T>() where T : Component =>
        Components.OfType<T>().Where(c => c != null).ToArray();
}

public class Component : Object
{
    public Component(IntPtr pointer) : base(pointer) { }
    public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component
{
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }
}

public sealed class SpriteRenderer : Component
{
    public SpriteRenderer(IntPtr pointer) : base(pointer) { }
    public Sprite sprite { get; set; }
}
