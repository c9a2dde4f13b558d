using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace SpellBrigadeDash;

/// <summary>Debug log: visible in the console window, in BepInEx's log file, AND in a plain
/// UTF-8 file at BepInEx/SpellBrigadeDash.log.
/// Step/StepOnce write STEP lines to that file, so when the game crashes the LAST STEP is
/// still there - SpellBrigadeDash.prev.log keeps the previous session's file when the next
/// game start truncates it.</summary>
internal static class ModLog
{
    /// <summary>The last STEP a previous session left behind, if it never exited cleanly
    /// (i.e. it crashed).</summary>
    public static string PreviousCrashStep { get; private set; }

    private static ManualLogSource _log;
    private static System.IO.StreamWriter _file;

    public static string FilePath => System.IO.Path.Combine(Paths.BepInExRootPath, "SpellBrigadeDash.log");
    public static string PreviousFilePath => System.IO.Path.Combine(Paths.BepInExRootPath, "SpellBrigadeDash.prev.log");

    /// <summary>Written as the last line at normal shutdown; its absence in the file means the
    /// game crashed.</summary>
    public const string CleanExit = "clean exit";

    /// <summary>
    /// The "step:" prefix keeps StepOnce keys apart from InfoOnce/WarnOnce keys, which share this
    /// one set.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Once = new();
    private static readonly System.Collections.Generic.Dictionary<string, float> Throttle = new();

    public static void Init(ManualLogSource log)
    {
        _log = log;
        // Copy the previous session's file aside BEFORE truncating it
        try
        {
            if (System.IO.File.Exists(FilePath))
            {
                // FileMode.Create below truncates the log, so the old copy must be taken first.
                System.IO.File.Copy(FilePath, PreviousFilePath, overwrite: true);
                // Did that session finish? Its last STEP stayed on disk - read it back
                string lastStep = null;
                foreach (var line in System.IO.File.ReadAllLines(FilePath))
                {
                    // ToFile writes the level "STEP " followed by a space, so only STEP lines
                    // contain this double-spaced marker. The last one in the file wins.
                    int i = line.IndexOf(" STEP  ", StringComparison.Ordinal);
                    if (i >= 0) lastStep = line[(i + " STEP  ".Length)..].Trim();
                }
                // A file with no STEP lines at all reports no crash.
                if (lastStep != null && lastStep != CleanExit) PreviousCrashStep = lastStep;
            }
        }
        catch (Exception ex) { log.LogWarning($"Could not read the previous {FilePath}: {ex.Message}"); }

        // FileShare.ReadWrite so a text editor can keep the log open while we write to it
        try
        {
            // Each line reaches disk at once because of AutoFlush, so a crash right after a Step
            // still leaves it in the file.
            _file = new System.IO.StreamWriter(
                new System.IO.FileStream(FilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
            { AutoFlush = true };
            _file.WriteLine($"{Plugin.Name} {Plugin.Version} log, started {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            if (PreviousCrashStep != null)
                _file.WriteLine($"Previous session did not exit cleanly; its last step was: {PreviousCrashStep} " +
                                $"(log kept as {System.IO.Path.GetFileName(PreviousFilePath)})");
        }
        catch (Exception ex) { log.LogWarning($"Could not open {FilePath}: {ex.Message}"); }
    }

    public static void Info(string msg) { _log?.LogInfo(msg); ToFile("INFO ", msg); }
    public static void Warn(string msg) { _log?.LogWarning(msg); ToFile("WARN ", msg); }
    public static void Error(string msg) { _log?.LogError(msg); ToFile("ERROR", msg); }
    public static void Debug(string msg)
    {
        _log?.LogDebug(msg);
        // Before ModConfig.Init runs, DiscoveryEnabled is null, so DEBUG lines from the load path
        // still reach the file.
        if (ModConfig.DiscoveryEnabled == null || ModConfig.DiscoveryEnabled.Value) ToFile("DEBUG", msg);
    }

    /// <summary>A progress breadcrumb, flushed IMMEDIATELY: when the game crashes inside a
    /// native/engine call, the last STEP line names the culprit.</summary>
    public static void Step(string msg) => ToFile("STEP ", msg);
    public static void StepOnce(string key, string msg) { if (Once.Add("step:" + key)) Step(msg); }
    public static void InfoOnce(string key, string msg) { if (Once.Add(key)) Info(msg); }
    public static void WarnOnce(string key, string msg) { if (Once.Add(key)) Warn(msg); }

    public static void ErrorThrottled(string key, Exception ex, float now, float seconds = 10f)
    {
        // The stored value is when this key was last logged. For example, with one logged at 3.0
        // s, a repeat at 12.9 s is dropped and one at 13.0 s is logged.
        if (Throttle.TryGetValue(key, out float lastLogged) && now - lastLogged < seconds) return;
        Throttle[key] = now;
        Error($"[{key}] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    private static void ToFile(string level, string msg)
    {
        if (_file == null) return;
        // The lock keeps lines written from other threads from interleaving.
        try { lock (_file) _file.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {msg}"); }
        catch { /* never let logging throw into game code */ }
    }
}

/// <summary>Dash that works: we move your character by hand - stopping at walls.</summary>
[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "com.zalrifen.spellbrigadedash";
    public const string Name = "SpellBrigadeDash";
    public const string Version = "0.5.1";

    internal static Harmony Harmony { get; private set; }

    public override void Load()
    {
        // This comes before config and patches so every later Load step leaves a STEP line.
        ModLog.Init(Log);
        ModLog.Step("Load: config");
        ModConfig.Init(Config);
        Harmony = new Harmony(Guid);
        ModLog.Step("Load: registering DashRunner");
        AddComponent<DashRunner>();
        ModLog.Step("Load: done");
        if (ModConfig.SafeMode.Value)
            ModLog.Warn("Debug.SafeMode is ON: no Harmony patches (no i-frames, no tracing).");
        ModLog.Info($"{Name} {Version} loaded. Discovery report: {(ModConfig.DiscoveryEnabled.Value ? "ON" : "off")}, " +
                    $"debug hotkeys: {(ModConfig.DebugHotkeys.Value ? "ON (hold " + ModConfig.PrettyKey(ModConfig.HotkeyModifier.Value) + ")" : "off")}.");
    }
}
