// Stand-in for BepInEx's config file, not the real BepInEx: a real file of sections and
// "Key = Value" lines, read when it exists and written at each Bind and each change of a value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<(string, string), string> _read = new();
    private readonly List<(string Section, string Key, string Description, Func<string> Text)> _entries = new();

    /// <summary>
    /// saveOnInit is ignored here; in BepInEx, true writes the file at once.
    /// </summary>
    public ConfigFile(string configPath, bool saveOnInit)
    {
        _path = configPath;
        if (!File.Exists(configPath))
            return;
        var section = "";
        foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            if (line.StartsWith("["))
                section = line.Trim('[', ']');
            else if (!line.StartsWith("#") && line.IndexOf('=') is var i and > 0)
                _read[(section, line[..i].Trim())] = line[(i + 1)..].Trim();
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T>(this, defaultValue);
        // A value that does not parse gives the default, as in BepInEx.
        if (_read.TryGetValue((section, key), out var text))
            try
            {
                entry.BoxedValue = typeof(T).IsEnum ? Enum.Parse(typeof(T), text)
                    : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or ArgumentException) { }
        _entries.Add((section, key, description, () => Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)));
        Save();
        return entry;
    }

    internal void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        using var writer = new StreamWriter(_path);
        foreach (var group in _entries.GroupBy(e => e.Section))
        {
            writer.WriteLine($"[{group.Key}]");
            foreach (var entry in group)
                writer.WriteLine($"\n## {entry.Description}\n{entry.Key} = {entry.Text()}");
        }
    }
}

public class ConfigEntry<T>
{
    private readonly ConfigFile _file;
    private T _value;

    internal ConfigEntry(ConfigFile file, T value)
    {
        _file = file;
        _value = value;
    }

    internal object BoxedValue { get => _value; set => _value = (T)value; }

    public T Value
    {
        get => _value;
        // No SettingChanged event is raised here, unlike BepInEx, and no acceptable-value check is
        // made.
        set
        {
            _value = value;
            _file.Save();
        }
    }
}
