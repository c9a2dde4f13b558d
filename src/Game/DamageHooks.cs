using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Harmony prefixes that skip damage-like methods while the wizard is invulnerable.
/// Candidates are the damage-named methods of the wizard's own component types (and
/// their game bases), of any health-like component found among its children (bounded
/// at 200), and the <c>Type:Method</c> entries configured in <c>GameHooks.DamageMethods</c>.
/// Void, bool, int and float methods are supported; a blocked call returns
/// <c>false</c> / <c>0</c> / <c>0f</c>.
/// </summary>
internal static class DamageHooks
{
    /// <summary>
    /// Accepts an optional network prefix, an optional verb, a required damage noun, an optional
    /// suffix and an optional numeric tail. "RpcLogic___TakeDamage_2", "OnHit" and a bare "Damage"
    /// all match.
    /// </summary>
    private static readonly Regex AutoName = new(
        @"^(?:UserCode_|RpcLogic___)?(?:Cmd|Rpc|Server|Client|Local|Net|Network|Target)?_?(?:Take|Receive|Apply|Handle|Process|On|Get)?(?:Damage|Damaged|Hit|Hurt|Harm)(?:Taken|Received|Rpc|Server|Client|Local)?(?:_\d+)?$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    /// <summary>
    /// This is a substring match on the full type name, so any name containing "stat" or "hp"
    /// anywhere is also scanned.
    /// </summary>
    private static readonly Regex HealthLikeType = new(
        @"(health|hurt|damage|life|hp|vital|stat|hitbox|defen|armor|armour)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Each method is patched at most once, even when HookFor runs again for a new player or world.
    /// </summary>
    private static readonly HashSet<MethodBase> Patched = new();
    public static List<string> PatchedNames { get; } = new();
    public static List<string> FailedNames { get; } = new();
    /// <summary>Hook calls seen on the wizard's own GameObject, per method.</summary>
    public static Dictionary<string, int> CallsOnLocal { get; } = new();

    // Native pointers of the local wizard's GameObjects, set via SetLocal.
    private static HashSet<nint> _localPtrs = new();

    /// <summary>True for a method name that looks like a damage/hit receiver.</summary>
    public static bool IsDamageLikeName(string name) => AutoName.IsMatch(name);

    /// <summary>
    /// This replaces the previous player's pointers rather than adding to them.
    /// </summary>
    public static void SetLocal(PlayerInfo p) => _localPtrs = p.GameObjectPtrs;

    public static void HookFor(PlayerInfo p)
    {
        if (ModConfig.SafeMode.Value) return;

        if (ModConfig.AutoDamageHooks.Value)
        {
            // Candidate types: the wizard's own component types (they may declare
            // damage methods) plus its bases; and any health-like component
            // type found on the wizard (patching is exact-type).
            var types = new HashSet<Type>();
            foreach (var c in p.Views)
                if (c.InteropType != null) types.Add(c.InteropType);
            try
            {
                var all = p.Root.GetComponentsInChildren<MonoBehaviour>(true);
                int scanned = 0;
                foreach (var mb in all)
                {
                    // A null entry (a missing script) is skipped; the scan goes on.
                    if (mb == null) continue;
                    // Only the first 200 components are checked; later health components are never
                    // considered.
                    if (++scanned > 200) break;
                    var full = Il2CppNames.FullName(mb);
                    if (!HealthLikeType.IsMatch(full)) continue;
                    var t = Il2CppNames.FindInteropType(full);
                    if (t != null) types.Add(t);
                }
            }
            catch (Exception ex) { ModLog.Debug("Scanning child components failed: " + ex.Message); }

            foreach (var t in types)
            {
                var chain = Reflect.SelfAndGameBases(t);
                foreach (var type in chain)
                {
                    // DeclaredOnly visits each inherited method once, on the type in the chain
                    // that declares it.
                    foreach (var m in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (!AutoName.IsMatch(m.Name)) continue;
                        TryPatch(m);
                    }
                }
            }
        }

        // Configured hooks: handled even if the names above were missed.
        HookConfigured();
    }

    /// <summary>Patches every <c>Type:Method</c> entry of <c>GameHooks.DamageMethods</c>.</summary>
    public static void HookConfigured()
    {
        if (ModConfig.SafeMode.Value) return;
        foreach (var entry in ModConfig.SplitList(ModConfig.DamageMethods.Value, ';'))
        {
            // "Health:TakeDamage" splits into two parts; a name with a second colon is rejected.
            var parts = entry.Split(':');
            // All three warnings share a key per entry, so a bad entry logs only once per session.
            if (parts.Length != 2) { ModLog.WarnOnce("dmg-cfg-" + entry, $"GameHooks.DamageMethods entry '{entry}' should look like Type:Method."); continue; }
            var t = Il2CppNames.FindInteropType(parts[0].Trim());
            if (t == null) { ModLog.WarnOnce("dmg-cfg-" + entry, $"GameHooks.DamageMethods: type '{parts[0]}' not found."); continue; }
            var found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(m => m.Name == parts[1].Trim()).ToList();
            if (found.Count == 0) ModLog.WarnOnce("dmg-cfg-" + entry, $"GameHooks.DamageMethods: method '{entry}' not found.");
            // Every overload with the configured name is patched.
            foreach (var m in found) TryPatch(m, force: true);
        }
    }

    /// <param name="force">False for the name-pattern auto hooks (parameterless
    /// methods are skipped). True for the hooks configured in
    /// <see cref="HookConfigured"/>, which may also be parameterless.</param>
    private static void TryPatch(MethodInfo m, bool force = false)
    {
        // The method is recorded before the checks, so a skipped or failed method is never retried
        // or listed twice.
        if (!Patched.Add(m)) return;
        var sig = $"{m.DeclaringType?.Name}.{m.Name}({string.Join(", ", m.GetParameters().Select(x => x.ParameterType.Name))}) : {m.ReturnType.Name}";

        // Property accessors, operators, abstract and open generic methods, and ref, out or
        // pointer parameters are not patched.
        if (m.IsAbstract || m.IsGenericMethodDefinition || m.IsSpecialName ||
            (!force && m.GetParameters().Length == 0) ||
            m.GetParameters().Any(x => x.ParameterType.IsByRef || x.ParameterType.IsPointer))
        { FailedNames.Add(sig + "  [skipped: unsupported signature]"); return; }

        string prefix;
        if (m.ReturnType == typeof(void)) prefix = nameof(PrefixVoid);
        else if (m.ReturnType == typeof(bool)) prefix = nameof(PrefixBool);
        else if (m.ReturnType == typeof(int)) prefix = nameof(PrefixInt);
        else if (m.ReturnType == typeof(float)) prefix = nameof(PrefixFloat);
        else { FailedNames.Add(sig + "  [skipped: return type]"); return; }

        // Without a native body, Harmony has nothing to detour on IL2CPP.
        var ptr = NativeCode.Pointer(m);
        if (ptr == IntPtr.Zero) { FailedNames.Add(sig + "  [skipped: no native code]"); return; }

        try
        {
            ModLog.Step($"damage hook patch: {sig} (native 0x{ptr.ToInt64():X})");
            Plugin.Harmony.Patch(m, prefix: new HarmonyMethod(typeof(DamageHooks).GetMethod(prefix, BindingFlags.NonPublic | BindingFlags.Static)));
            ModLog.Step("damage hook patch ok");
            PatchedNames.Add(sig);
            ModLog.Info($"I-frame hook installed on {sig}");
        }
        catch (Exception ex) { FailedNames.Add(sig + $"  [patch failed: {ex.Message}]"); ModLog.Warn($"Could not hook {sig}: {ex.Message}"); }
    }

    // ---- Harmony prefixes: one per return type, all sharing ShouldBlock ----
    private static bool PrefixVoid(object __instance, MethodBase __originalMethod) => !ShouldBlock(__instance, __originalMethod);

    private static bool PrefixBool(object __instance, MethodBase __originalMethod, ref bool __result)
    {
        // A Harmony prefix that returns false skips the original, and the caller sees __result
        // instead.
        if (!ShouldBlock(__instance, __originalMethod)) return true;
        __result = false; return false;
    }

    private static bool PrefixInt(object __instance, MethodBase __originalMethod, ref int __result)
    {
        if (!ShouldBlock(__instance, __originalMethod)) return true;
        __result = 0; return false;
    }

    private static bool PrefixFloat(object __instance, MethodBase __originalMethod, ref float __result)
    {
        if (!ShouldBlock(__instance, __originalMethod)) return true;
        __result = 0f; return false;
    }

    private static bool ShouldBlock(object instance, MethodBase method)
    {
        try
        {
            // An instance that is not a Component is never blocked.
            if (instance is not Component c) return false;
            var ptr = c.gameObject.Pointer;
            bool inv = Invulnerability.IsInvulnerable(ptr);
            if (_localPtrs.Contains(ptr))
            {
                var name = method.DeclaringType?.Name + "." + method.Name;
                CallsOnLocal.TryGetValue(name, out var cLocal);
                CallsOnLocal[name] = cLocal + 1;
                // cLocal is the count before this call, so only the first three calls per method
                // are logged.
                if (cLocal < 3) ModLog.Info($"Damage hook {name} fired on your wizard (invulnerable: {inv}).");
            }
            if (!inv) return false;
            Invulnerability.BlockedHits++;
            return true;
        }
        catch { return false; }
    }
}
