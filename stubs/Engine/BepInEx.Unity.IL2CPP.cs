// Stand-in for BepInEx's base of IL2CPP plugins, not the real BepInEx.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
    protected BasePlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Log = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();

    /// <summary>Puts the component on a GameObject of its own, which the player loop then runs.</summary>
    public T AddComponent<T>() where T : MonoBehaviour => new GameObject(typeof(T).Name).AddComponent<T>();
}
