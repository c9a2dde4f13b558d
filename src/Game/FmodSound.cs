using System.Reflection;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Optional dash SFX through FMOD.
/// Playing is reflection-only — <c>FMODUnity.RuntimeManager.PlayOneShot(string path, Vector3)</c> —
/// so missing FMOD, a missing event, or a renamed API all degrade to a one-line log.
/// The event to use:
/// <c>Sound.FmodEvent</c>, or (<c>auto</c>) the first event whose path contains a clip
/// hint (no <c>loop</c>/<c>music</c>/<c>amb</c>).
/// </summary>
internal static class FmodSound
{
    private const BindingFlags Static = BindingFlags.Public | BindingFlags.Static;
    private const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;

    private static bool _resolved;
    private static Type _runtimeManager;

    public static bool Available
    {
        get
        {
            // The lookup runs once and a miss is cached, so if FMOD loads later it is not picked
            // up.
            if (!_resolved) { _resolved = true; _runtimeManager = Il2CppNames.FindInteropType("FMODUnity.RuntimeManager"); }
            return _runtimeManager != null;
        }
    }
    /// <summary>Which event is used / why FMOD is unusable (shown in the discovery report).</summary>
    public static string Status { get; private set; } = "not used yet";

    private static string _eventPath;
    private static bool _picked, _broken;

    /// <summary>Picks the event ahead of the first play.</summary>
    public static void Prepare() { if (!_picked && !_broken && Available) Pick(); }

    /// <summary>Plays the chosen event at a world position (no-op when unusable).</summary>
    public static void Play(Vector3 position)
    {
        // After the chosen event fails once, the dash sound stays silent for the rest of the
        // session.
        if (_broken || !Available) return;
        if (!_picked) Pick();
        // Pick has already run, so an empty result here means nothing matched, and picking is not
        // retried.
        if (string.IsNullOrEmpty(_eventPath)) return;
        try { PlayPath(_eventPath, position); }
        catch (Exception ex)
        {
            _broken = true;
            // Reflection wraps the callee's exception in a TargetInvocationException; the inner
            // one carries the real message.
            Status = "playing '" + _eventPath + "' failed: " + (ex.InnerException ?? ex).Message;
            ModLog.Warn("Dash sound: " + Status);
        }
    }

    /// <summary>One-off play of an explicit path with its own guard: a path
    /// that fails once is remembered and never played again this session.</summary>
    private static readonly HashSet<string> FailedPaths =
        new(StringComparer.Ordinal);

    public static void PlayEvent(string path, Vector3 position)
    {
        path = path.Trim();
        // Paths are trimmed first, so a whitespace-only path counts as empty. Paths that differ
        // only in case are tracked separately.
        if (path.Length == 0 || FailedPaths.Contains(path) || !Available) return;
        try { PlayPath(path, position); }
        catch (Exception ex)
        {
            FailedPaths.Add(path);
            ModLog.Warn($"FMOD event '{path}' failed ({(ex.InnerException ?? ex).Message}); it won't be played again this session.");
        }
    }

    /// <summary><c>PlayOneShot(string, Vector3)</c> when available, else
    /// <c>CreateInstance(string)</c> + <c>start()</c> + <c>release()</c>.</summary>
    private static void PlayPath(string path, Vector3 position)
    {
        // The method lookup is repeated on every play.
        var m = _runtimeManager.GetMethods(Static).FirstOrDefault(x =>
            x.Name == "PlayOneShot" && x.GetParameters().Length == 2 &&
            x.GetParameters()[0].ParameterType == typeof(string) &&
            x.GetParameters()[1].ParameterType == typeof(Vector3));
        if (m != null) { m.Invoke(null, new object[] { path, position }); return; }

        var create = _runtimeManager.GetMethods(Static).FirstOrDefault(x =>
            x.Name == "CreateInstance" && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(string));
        if (create == null) throw new MissingMethodException("RuntimeManager has neither PlayOneShot(string, Vector3) nor CreateInstance(string)");
        var instance = create.Invoke(null, new object[] { path });
        // release after start lets FMOD free the instance once it finishes playing.
        instance?.GetType().GetMethod("start", Instance, null, Type.EmptyTypes, null)?.Invoke(instance, null);
        instance?.GetType().GetMethod("release", Instance, null, Type.EmptyTypes, null)?.Invoke(instance, null);
    }

    private static void Pick()
    {
        // Set first, so a failed or empty listing is not repeated on every play.
        _picked = true;
        var configured = ModConfig.SoundFmodEvent.Value.Trim();
        // An empty value or "auto" (in any case) selects automatic picking.
        if (configured.Length > 0 && !configured.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            _eventPath = configured;
            Status = "using configured FMOD event '" + configured + "'";
            ModLog.Info("Dash sound: " + Status);
            return;
        }
        var events = ListEvents();
        // Hint order is priority: the first hint with any match wins. Events are sorted, so within
        // that hint the first path alphabetically is chosen.
        var hints = ModConfig.SplitList(ModConfig.SoundClipHints.Value.ToLowerInvariant(), ',');
        foreach (var hint in hints)
        {
            _eventPath = events.FirstOrDefault(e =>
            {
                var l = e.ToLowerInvariant();
                // These are plain substring tests, so any path containing "amb" is excluded.
                return l.Contains(hint) && !l.Contains("loop") && !l.Contains("music") && !l.Contains("amb");
            });
            if (_eventPath != null) break;
        }
        Status = _eventPath != null
            ? $"auto-picked FMOD event '{_eventPath}' (out of {events.Count}); set Sound.FmodEvent to choose another"
            : $"no dash-like FMOD event among {events.Count} (see the discovery report and set Sound.FmodEvent)";
        ModLog.Info("Dash sound: " + Status);
    }

    /// <summary>Lists every FMOD event path reachable from the loaded banks (for the
    /// discovery report). Returns an empty list if FMOD/Studio isn't usable.</summary>
    public static List<string> ListEvents()
    {
        var result = new List<string>();
        if (!Available) return result;
        try
        {
            var sys = _runtimeManager.GetProperty("StudioSystem", Static)?.GetValue(null);
            if (sys == null) return result;
            foreach (var bank in OutArray(sys, "getBankList"))
                foreach (var ev in OutArray(bank, "getEventList"))
                {
                    var path = OutString(ev, "getPath");
                    if (!string.IsNullOrEmpty(path)) result.Add(path);
                    // Listing stops at 5000 paths, still sorted.
                    if (result.Count >= 5000) { result.Sort(StringComparer.Ordinal); return result; }
                }
        }
        catch (Exception ex) { ModLog.Warn("Listing FMOD events failed: " + (ex.InnerException ?? ex).Message); }
        result.Sort(StringComparer.Ordinal);
        return result;
    }

    /// <summary>
    /// Lazy iterator: the call runs only when enumerated, so its exceptions reach the caller's try.
    /// Invoke writes the out value back into args[0].
    /// </summary>
    private static IEnumerable<object> OutArray(object target, string method)
    {
        var m = target.GetType().GetMethods(Instance)
            .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1 && x.GetParameters()[0].IsOut);
        if (m == null) yield break;
        var args = new object[1];
        m.Invoke(target, args);
        if (args[0] is not System.Collections.IEnumerable seq) yield break;
        foreach (var o in seq) if (o != null) yield return o;
    }

    private static string OutString(object target, string method)
    {
        var m = target.GetType().GetMethods(Instance)
            .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1 && x.GetParameters()[0].IsOut);
        if (m == null) return null;
        var args = new object[1];
        m.Invoke(target, args);
        return args[0]?.ToString();
    }
}
