using System.Collections.Concurrent;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Developer tool (<c>Discovery.TraceLevelUpMethods</c>): counts the calls of up to
/// <c>Discovery.TraceMaxMethods</c> game methods with a Harmony prefix, the level-up shop
/// classes first. Methods whose native code isn't exclusively theirs are left alone (merged
/// bodies crashed the game), and so is any method a crashed earlier session was tracing:
/// each patch and each first call leaves a STEP line naming the method, and the next start
/// adds that method to the skip file.
/// </summary>
internal static class MethodTracer
{
    private const string PatchStep = "trace patch: ";
    private const string CallStep = "trace call: ";

    /// <summary>Exact shop class names, in this order, then any shop-like name, then the rest.</summary>
    private static readonly string[] ShopFirst = { "StoreManager", "StoreItemDatabase", "StoreItem", "ImprovementItem", "CharacterImprovementItem" };
    private static readonly Regex ShopLike = new("(Store|Shop|Improvement|LevelUp|PartyLevel|Reroll|Offer|Upgrade)", RegexOptions.CultureInvariant);

    private static readonly Dictionary<Type, string> Keywords = new()
    {
        [typeof(void)] = "void", [typeof(bool)] = "bool", [typeof(int)] = "int", [typeof(long)] = "long",
        [typeof(float)] = "float", [typeof(double)] = "double", [typeof(string)] = "string", [typeof(object)] = "object",
    };

    private static bool _installed;
    /// <summary>Written before the patches are made and only read afterwards, so the prefix may read it from any thread.</summary>
    private static readonly Dictionary<MethodBase, string> Labels = new();

    public static List<string> Traced { get; } = new();
    public static ConcurrentDictionary<string, int> Calls { get; } = new();
    public static List<string> Skipped { get; } = new();
    public static List<string> Failed { get; } = new();

    /// <summary>One method label a line: the methods never to trace again.</summary>
    public static string SkipFilePath => Path.Combine(Paths.BepInExRootPath, "SpellBrigadeDash-trace-skip.txt");

    /// <summary>"StoreManager.ChooseShopItem(StoreItem)".</summary>
    public static string Label(MethodInfo m) =>
        $"{Pretty(m.DeclaringType)}.{m.Name}({string.Join(", ", m.GetParameters().Select(p => Pretty(p.ParameterType)))})";

    /// <summary>A type as C# writes it: <c>float</c>, <c>List&lt;StoreItem&gt;</c>, <c>int[]</c>, <c>ref Vector3</c>.</summary>
    public static string Pretty(Type t)
    {
        if (t == null) return "?";
        if (Keywords.TryGetValue(t, out var k)) return k;
        if (t.IsByRef) return "ref " + Pretty(t.GetElementType());
        if (t.IsArray) return Pretty(t.GetElementType()) + "[]";
        if (!t.IsGenericType) return t.Name;
        var tick = t.Name.IndexOf('`');
        return (tick > 0 ? t.Name[..tick] : t.Name) + "<" + string.Join(", ", t.GetGenericArguments().Select(Pretty)) + ">";
    }

    public static void Install()
    {
        if (_installed || ModConfig.SafeMode.Value || !ModConfig.TraceLevelUpMethods.Value) return;
        _installed = true;

        var skip = new HashSet<string>();
        try
        {
            if (File.Exists(SkipFilePath))
                foreach (var line in File.ReadAllLines(SkipFilePath)) if (line.Trim().Length > 0) skip.Add(line.Trim());
            // The previous session ended without a clean exit while patching or running a traced method.
            var crash = ModLog.PreviousCrashStep;
            var crashed = crash == null ? null
                : crash.StartsWith(PatchStep, StringComparison.Ordinal) ? crash[PatchStep.Length..]
                : crash.StartsWith(CallStep, StringComparison.Ordinal) ? crash[CallStep.Length..] : null;
            if (crashed != null && skip.Add(crashed))
            {
                File.AppendAllText(SkipFilePath, crashed + Environment.NewLine);
                ModLog.Warn($"Method tracer: the last session crashed while tracing {crashed}; it is never traced again (listed in {SkipFilePath}).");
            }
        }
        catch (Exception ex) { ModLog.Warn($"Method tracer: skip file {SkipFilePath}: {ex.Message}"); }

        var max = Math.Max(0, ModConfig.TraceMaxMethods.Value);
        var candidates = new List<MethodInfo>();
        try
        {
            var types = Il2CppNames.GameTypes()
                .Where(t => !t.IsEnum && !t.IsInterface && !t.ContainsGenericParameters && !t.Name.Contains('<'))
                .OrderBy(Rank).ThenBy(t => t.FullName);
            foreach (var t in types)
            {
                if (candidates.Count >= max * 4) break;
                MethodInfo[] methods;
                try { methods = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic); }
                catch { continue; }
                // Property accessors and operators are left out; so is anything without native code (the interop's own helpers).
                candidates.AddRange(methods.Where(m => !m.IsSpecialName && !m.IsAbstract && !m.ContainsGenericParameters &&
                    !m.Name.StartsWith("Native", StringComparison.Ordinal) && !m.Name.Contains('<') && NativeCode.Pointer(m) != 0));
            }
        }
        catch (Exception ex) { ModLog.Warn("Method tracer: listing game methods failed: " + ex.Message); }

        // Every candidate is inspected before any is judged, so code shared between two of them shows.
        foreach (var m in candidates) Labels[m] = Label(m);
        foreach (var m in candidates) NativeCode.Inspect(m, Labels[m]);

        var prefix = new HarmonyMethod(typeof(MethodTracer).GetMethod(nameof(Count), BindingFlags.NonPublic | BindingFlags.Static));
        foreach (var m in candidates)
        {
            if (Traced.Count >= max) break;
            var label = Labels[m];
            if (skip.Contains(label)) { Skipped.Add(label); continue; }
            if (!NativeCode.CanPatch(m, label, out var why)) { Failed.Add($"{label}  [{why}]"); continue; }
            try
            {
                ModLog.Step(PatchStep + label);
                Plugin.Harmony.Patch(m, prefix: prefix);
                Traced.Add(label);
            }
            catch (Exception ex) { Failed.Add($"{label}  [patch failed: {ex.Message}]"); }
        }
        ModLog.Info($"Method tracer: tracing {Traced.Count} game method(s); {Skipped.Count} skipped (crashed before), {Failed.Count} refused.");
    }

    private static int Rank(Type t)
    {
        var i = Array.IndexOf(ShopFirst, t.Name);
        return i >= 0 ? i : ShopLike.IsMatch(t.Name) ? ShopFirst.Length : ShopFirst.Length + 1;
    }

    /// <summary>The Harmony prefix: counts the call and lets the method run.</summary>
    private static void Count(MethodBase __originalMethod)
    {
        try
        {
            if (!Labels.TryGetValue(__originalMethod, out var label)) return;
            // The first call leaves a STEP line, so a crash inside it names the method.
            if (Calls.AddOrUpdate(label, 1, (_, n) => n + 1) == 1) ModLog.Step(CallStep + label);
        }
        catch { /* never let tracing throw into game code */ }
    }
}
