/*
 * BepInEx IL2CPP entry point. Load binds the suit colour, outline and window-key settings into
 * static fields that the rest of the plugin reads, then adds SuitColorBehaviour. Two helpers
 * convert between RRGGBB strings and Color.
 */
using System.Globalization;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MelnoLix;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "evrivik.suitcolor";
    public const string Name = "EVRIVIK Couleur du chat";
    public const string Version = "1.0.0";

    /// <summary>Original suit color.</summary>
    public const string Original = "C04462";

    internal static ManualLogSource Logger;
    internal static ConfigEntry<string> SuitColor;
    internal static ConfigEntry<bool> RecolorOutline;
    internal static ConfigEntry<Key> WindowKey;

    public override void Load()
    {
        Logger = Log;
        SuitColor = Config.Bind("Couleur", "Suit", Original,
            "Couleur principale de la combinaison (hexadécimal RRGGBB). "
            + Original + " = couleur d'origine.");
        RecolorOutline = Config.Bind("Couleur", "RecolorOutline", true,
            "Teinte aussi le contour sombre (bordeaux) dans la nouvelle couleur.");
        WindowKey = Config.Bind("Couleur", "Key", Key.F10,
            "Touche de la fenêtre de choix de couleur.");
        AddComponent<SuitColorBehaviour>();
        Log.LogInfo($"{Name} {Version} chargé (couleur {SuitColor.Value})");
    }

    public static bool TryParse(string hex, out Color color)
    {
        color = Color.white;
        // Surrounding spaces and a leading # are ignored. Anything but exactly six hex digits
        // returns false and leaves color white.
        hex = (hex ?? "").Trim().TrimStart('#');
        if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber,
            CultureInfo.InvariantCulture, out int value))
            return false;
        // "FF8000" gives 1, 128/255 ≈ 0.502 and 0.
        color = new Color(((value >> 16) & 0xFF) / 255f,
                          ((value >> 8) & 0xFF) / 255f,
                          (value & 0xFF) / 255f);
        return true;
    }

    /// <summary>
    /// Alpha is dropped and each channel is rounded, so Hex of a TryParse result gives back the
    /// same six digits in upper case.
    /// </summary>
    public static string Hex(Color c) =>
        $"{Mathf.RoundToInt(c.r * 255):X2}{Mathf.RoundToInt(c.g * 255):X2}{Mathf.RoundToInt(c.b * 255):X2}";
}
