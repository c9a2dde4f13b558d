/*
 * Builds a plain-text report of damage balance numbers by scanning loaded Unity objects: spell
 * base stats, fire and double-fire burn settings, lava zone ticks, up to five meteor areas and a
 * summary of live enemies. Describe writes into the caller's builder and wraps each section in
 * Try, so a failing section adds an error line and the rest still runs. Tick is called repeatedly
 * with a time value and logs the same enemy summary at most once per interval. Both paths share
 * DescribeEnemies, and all numbers go through F.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace SpellBrigadeDash.Discovery;

/// <summary>
/// Reference numbers for damage balancing. All damage in the game is multiplied by the
/// wizard's Damage stat after calculation, so the spell-side numbers below are
/// pre-multiplier per-hit values; a damage lever converts with spell damage x wizard Damage %.
/// Reads general balance objects only; writes nothing, installs nothing.
/// </summary>
internal static class DamageReference
{
    /// <summary>Appends the reference notes to the given builder.</summary>
    public static void Describe(StringBuilder sb)
    {
        sb.AppendLine("Spells (SpellConfiguration base stats; Damage is per hit or tick, before the wizard's Damage % and crits):");
        Try(sb, "spells", () =>
        {
            // Ordinal sorting on the spell type's text keeps the line order stable whatever order
            // the objects were loaded in.
            foreach (var c in Resources.FindObjectsOfTypeAll<SpellConfiguration>()
                .Where(c => c != null).OrderBy(c => c.SpellType.ToString(), StringComparer.Ordinal))
            {
                var parts = new List<string>();
                var stats = c.Stats;
                if (stats != null)
                    for (int i = 0; i < stats.Count; i++)
                    {
                        var s = stats[i];
                        // Null stat entries are skipped, and a spell with no stats prints nothing
                        // after its colon.
                        if (s != null) parts.Add($"{s.Stat} {F(s.Value)}");
                    }
                sb.AppendLine($"  {c.SpellType} ({c.name}): {string.Join(", ", parts)}");
            }
        });
        sb.AppendLine();
        Try(sb, "fire burn", () =>
        {
            foreach (var e in Resources.FindObjectsOfTypeAll<ElementEffectConfiguration>())
            {
                if (e == null) continue;
                var f = e.FireEffectConfiguration;
                if (f != null)
                    sb.AppendLine($"Fire burn ({e.name}): {f.NumberOfBurns} burns, {F(f.SecondsBetweenBurns)} s apart, each {F(f.BurnDamageFactor)} x the hit's damage");
                var d = e.FireDoubleEffectConfiguration;
                if (d != null)
                    sb.AppendLine($"Double-fire burn: {d.NumberOfBurns} burns, {F(d.SecondsBetweenBurns)} s apart, each {F(d.BurnDamageFactor)} x the hit's damage");
            }
        });
        Try(sb, "lava", () =>
        {
            foreach (var l in Resources.FindObjectsOfTypeAll<LavaZoneConfiguration>())
            {
                if (l == null) continue;
                // Evaluates the enemy damage at four fixed tick counts and joins the results with
                // slashes.
                var atTick = string.Join(" / ", new[] { 1, 5, 10, 20 }.Select(t => F(l.GetEnemyDamageForEnemy(t))));
                sb.AppendLine($"Lava zone ({l.name}): a tick every {F(l.TimeBetweenTicks)} s; base damage to enemies {l.BaseDamageForEnemy}, " +
                    $"to players {l.BaseDamageForPlayer}; enemy damage at tick 1 / 5 / 10 / 20: {atTick}");
            }
        });
        Try(sb, "meteor", () =>
        {
            // Take(5) caps the section at five meteor areas, however many instances are loaded.
            foreach (var m in Resources.FindObjectsOfTypeAll<MeteorDamageArea>().Where(m => m != null).Take(5))
                sb.AppendLine($"Meteor damage area ({m.gameObject.name}): {m.numberOfDamageTicks} ticks, {F(m.secondsBetweenDamageTicks)} s apart, " +
                    $"radius {F(m.damageRadius)} (x{F(m.damageRadiusMultiplier)}), damage divided by {F(m.damageDivider)}");
        });
        sb.AppendLine();
        Try(sb, "enemies", () => sb.AppendLine("Enemies alive now: " + DescribeEnemies()));
    }

    private const float EnemyLogSeconds = 60f;
    private static float _nextEnemyLog;
    private static bool _enemyLogOff;

    /// <summary>
    /// Once a minute, if discovery is on: what the live enemies look like (count, and
    /// max health per enemy kind).
    /// </summary>
    public static void Tick(float now)
    {
        // _nextEnemyLog starts at zero, so the first call with a non-negative time logs at once.
        if (_enemyLogOff || !ModConfig.DiscoveryEnabled.Value || now < _nextEnemyLog) return;
        // The next log time is set before the work runs, so the interval holds even when the work
        // throws. For example, now 12.5 schedules the next log at 72.5.
        _nextEnemyLog = now + EnemyLogSeconds;
        try
        {
            var text = DescribeEnemies();
            if (text != "none") ModLog.Info("Enemy health now (for balancing Blazing Dash): " + text);
        }
        catch (Exception ex)
        {
            // The flag is never cleared, so one failure stops Tick's logging for the rest of the
            // session. Describe's enemy section is unaffected.
            _enemyLogOff = true;
            ModLog.Warn("Enemy health log switched off: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>Live enemy count and max (and base) health, grouped by enemy kind.</summary>
    private static string DescribeEnemies()
    {
        // Passing false leaves inactive objects out of the search.
        var all = UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<EnemyHealthContainer>(), false);
        if (all == null || all.Length == 0) return "none";
        var names = new Dictionary<string, List<float>>();
        var bases = new Dictionary<string, float>();
        int live = 0;
        foreach (var o in all)
        {
            // The search returns base Unity objects, so each one is cast. Entries that fail the
            // cast are skipped and not counted.
            var c = o?.TryCast<EnemyHealthContainer>();
            if (c == null) continue;
            live++;
            // The boss suffix is part of the key, so bosses and ordinary enemies of the same kind
            // are grouped apart.
            string name = Clean(c.gameObject.name) + (c.IsBoss ? " (boss)" : "");
            if (!names.TryGetValue(name, out var list)) names[name] = list = new List<float>();
            list.Add(c.MaxHealth);
            // Keeps the maxHealth field of the last enemy seen in each group. MaxHealth is
            // gathered per enemy into the range.
            bases[name] = c.maxHealth;
        }
        if (live == 0) return "none";
        // Only the 12 largest groups are listed, but the leading count includes every live enemy.
        return live + ": " + string.Join("; ", names.OrderByDescending(g => g.Value.Count).Take(12)
            .Select(g => $"{g.Key} x{g.Value.Count} max HP {Range(g.Value)} (base {F(bases[g.Key])})"));
    }

    /// <summary>Varied health shows up as a range, otherwise one number.</summary>
    private static string Range(List<float> values)
    {
        float lo = values.Min(), hi = values.Max();
        // Spreads under 0.5 print as one number. For example, 100 and 100.3 give "100", while 100
        // and 150 give "100-150".
        return Math.Abs(hi - lo) < 0.5f ? F(lo) : F(lo) + "-" + F(hi);
    }

    /// <summary>"CannonTurret_Shared (var. 2)" is one enemy kind; drop the Unity decorations.</summary>
    private static string Clean(string name)
    {
        var n = name.Replace("(Clone)", "").Trim();
        // "CannonTurret_Shared (var. 2)(Clone)" becomes "CannonTurret_Shared (var. 2)" and is then
        // cut at " (" to "CannonTurret_Shared".
        int i = n.IndexOf(" (", StringComparison.Ordinal);
        return i > 0 ? n.Substring(0, i) : n;
    }

    /// <summary>
    /// Prints at most two decimals with a period separator in any locale. For example, 3.14159
    /// gives "3.14" and 2.0 gives "2".
    /// </summary>
    private static string F(float v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    private static void Try(StringBuilder sb, string what, Action a)
    {
        try { a(); }
        catch (Exception ex) { sb.AppendLine($"  !! {what} failed: {ex.GetType().Name}: {ex.Message}"); }
    }
}
