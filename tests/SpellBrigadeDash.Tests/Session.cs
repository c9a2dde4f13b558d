using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace SpellBrigadeDash.Tests;

/// <summary>The host's part for a test (inside a Sandbox): a fresh BepInEx folder holding the
/// given settings, the plug-in loaded through the loader stand-in, the stand-in level built.</summary>
internal static class Session
{
    public static string Root { get; private set; } = "";

    public static string ConfigPath => Path.Combine(Root, "config", Plugin.Guid + ".cfg");

    /// <summary>Loads the plug-in over a config file holding <paramref name="config"/> (INI text),
    /// marked current so no migration resets it.</summary>
    public static void Load(string config = "", bool current = true)
    {
        Root = Path.Combine(Path.GetTempPath(), "sbd-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, config + (current ? "\n[Internal]\nConfigVersion = 10\n" : ""));
        StandInChainloader.LoadPlugin<Plugin>(Root);
    }

    /// <summary>Load, build the level and run a second of frames (the wizard is found, the run starts).</summary>
    public static StandInLevel Start(string config = "", bool remote = false, WizardBody body = WizardBody.Rigidbody)
    {
        Load(config);
        var level = StandInLevel.Build(remote, body);
        EngineHost.Run(1f);
        return level;
    }

    /// <summary>A tap of the key on the next frame, then the given time of frames.</summary>
    public static void Press(KeyCode key, float thenSeconds = 0.5f)
    {
        EngineHost.Tap(key);
        EngineHost.Run(thenSeconds);
    }

    /// <summary>The mod's own log file as it stands.</summary>
    public static string Log => ReadShared(ModLog.FilePath);

    public static string ReadShared(string path)
    {
        using var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(s).ReadToEnd();
    }
}
