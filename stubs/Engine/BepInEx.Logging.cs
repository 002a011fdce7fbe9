// Stand-in for BepInEx's log, not the real BepInEx: it prints to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    private readonly string _sourceName;

    public ManualLogSource(string sourceName) => _sourceName = sourceName;

    public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
    public void LogError(object data) => Console.WriteLine($"[Error  :{_sourceName}] {data}");
}
