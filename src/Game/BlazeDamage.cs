using System;
using System.Collections.Generic;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>Blazing Dash's damage: while a fire patch is up, enemies standing in it take a
/// fire hit once per tick through the game's own damage path (Hitbox.Hit with a player spell
/// damage info), scaled by your Damage and Spell Size stats.
/// <c>Dash.BlazingDashDamage</c> is the per-tick base, tunable while testing; when that's 0
/// the game's Trail spell damage is used.</summary>
internal sealed class BlazeDamage
{
    /// <summary>What the damage is doing right now, for the discovery report.</summary>
    public string Status { get; private set; } = "no Blazing Dash yet";

    private const float ScanSeconds = 0.1f;
    private const float StatsSeconds = 2f;
    private const float SummarySeconds = 10f;
    private const float FallbackBaseDamage = 15f;
    private const float FlameRadiusFactor = 0.35f;
    private const float MaxTargetRadius = 3f;
    private const int MaxErrors = 5;
    private const int DetailedHits = 10;

    private readonly BlazeTicks _ticks = new(0.5f);
    private float _nextScan;
    private bool _off;
    private int _errors;

    private GameplayPlayerIdentity _identity;
    private string _baseSource = "", _trailSource = "";
    private float _damageMultiplier = 1f, _sizeMultiplier = 1f;
    private float? _trailBase;
    private float _nextStats;
    private bool _statsLogged;
    private int _statsLogs;
    private SpellType _spell = SpellType.FIRE_TRAIL;
    private bool _crits = true;
    private bool _spellChosen, _spellSwitched;

    private int _detailed;
    private int _hits;
    private float _dealt;
    private float _nextSummary;
    private readonly HashSet<long> _hitTargets = new();

    /// <summary>The player's Spell Size multiplier (read every couple of seconds), for the
    /// visual to grow in lockstep with the damage area.</summary>
    public float SizeMultiplier => _sizeMultiplier;

    /// <summary>The coverage radius of one fire patch, scaled by the player's Spell Size.</summary>
    public float FlameRadius(PlayerInfo p, float now)
    {
        RefreshStats(now);
        // The 0.05 floor keeps a zero or negative GameFireScale from collapsing the radius.
        return FlameRadiusFactor * p.VisualSize * Math.Max(0.05f, ModConfig.GameFireScale.Value) * _sizeMultiplier;
    }

    /// <summary>The dash path calls this once per fire patch (ground position, radius, when it fades).</summary>
    public void AddFlame(Vector3 ground, float radius, float until)
    {
        if (!_off) _ticks.AddFlame(ground.x, ground.z, radius, until);
    }

    /// <summary>Drops all fire patches and looks the wizard up again on the next hit.</summary>
    public void Clear()
    {
        _ticks.Clear();
        _identity = null;   // the next patch can resolve a freshly spawned wizard's stats
    }

    public void Update(float now)
    {
        // Scans run at most every 0.1 s whatever the frame rate. How often one enemy is hit is
        // limited separately by _ticks.TryHit.
        if (_off || now < _nextScan) return;
        _nextScan = now + ScanSeconds;
        _ticks.Prune(now);
        if (_ticks.FlameCount > 0)
        {
            try { Scan(now); }
            catch (Exception ex) { Fail("scanning for enemies in the fire", ex); }
        }
        if (_hits > 0 && now >= _nextSummary)
        {
            if (ModConfig.DiscoveryEnabled.Value)
                ModLog.Info($"Blazing Dash: {_hits} fire hit(s) on {_hitTargets.Count} enemy(ies) in the last " +
                            $"{SummarySeconds:0} s, {_dealt:0} damage " +
                            "(with crits, before the burn that follows).");
            _hits = 0;
            _dealt = 0f;
            _hitTargets.Clear();
        }
    }

    private void Scan(float now)
    {
        var enemies = Enemy.AllEnemies;
        if (enemies == null || enemies.Count == 0) return;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e == null) continue;
            // Cheap check at the root position first, so far-away enemies skip the bounds read.
            var rootPos = e.transform.position;
            // The 3-unit radius equals the cap on the footprint radius, so the second check can
            // only narrow this one.
            if (!_ticks.InFlame(rootPos.x, rootPos.z, MaxTargetRadius, now)) continue;
            var hb = e.hitbox;
            if (hb == null) continue;
            var health = hb.HealthContainer;
            if (health == null || health.CurrentHealth <= 0f) continue;
            // Then the body's footprint must touch the fire.
            Footprint(hb, rootPos, out float cx, out float cz, out float r);
            if (!_ticks.InFlame(cx, cz, r, now)) continue;
            // The enemy's native pointer serves as its identity for per-enemy hit limiting and the
            // summary count.
            if (!_ticks.TryHit(e.Pointer.ToInt64(), now)) continue;
            // A false return ends the whole scan, for example while no stats are found. The
            // enemy's TryHit slot is still used up for this pass.
            if (!Hit(e, hb, health, now)) return;
        }
    }

    /// <summary>The enemy's body footprint on the ground: the center and the larger
    /// horizontal half-extent of its first collider.</summary>
    private static void Footprint(Hitbox hb, Vector3 pos, out float x, out float z, out float r)
    {
        // An enemy without a usable collider is treated as a 0.3-radius point at its root.
        x = pos.x; z = pos.z; r = 0.3f;
        var cols = hb.colliders;
        if (cols == null || cols.Count == 0) return;
        var col = cols[0];
        if (col == null) return;
        var b = col.bounds;
        x = b.center.x;
        z = b.center.z;
        // Largest half-extent, capped at 3. For example, bounds of 1.2 by 0.8 give r = 0.6.
        r = Math.Min(MaxTargetRadius, Math.Max(b.size.x, b.size.z) * 0.5f);
    }

    /// <summary>One instant hit on one enemy through the game's own damage path
    /// (Hitbox.Hit): hit reactions, crits. Returns false to stop this scan.</summary>
    private bool Hit(Enemy e, Hitbox hb, HealthContainer health, float now)
    {
        RefreshStats(now);
        var stats = _identity?.stats;
        if (_identity == null || stats == null) { Status = "waiting for your wizard's stats"; return false; }
        float damage = BlazeMath.PerTick(BaseDamage(), _damageMultiplier);
        float before = health.CurrentHealth;
        try
        {
            hb.Hit(MakeInfo(_identity.OwnerClientId, stats, damage));
        }
        catch (Exception ex)
        {
            // Only the first hit failure tries switching the credited spell. A true return keeps
            // the scan going.
            if (!_spellSwitched && SwitchSpell(stats, ex)) return true;   // retry next tick, fixed
            Fail("hitting an enemy", ex);
            // If Fail has just switched the feature off, this returns false and the scan stops.
            return !_off;   // one failure costs nothing further this dash
        }
        float after = health.CurrentHealth;
        // Killing hits drop health to 0 at most; a missed call changes nothing
        // (the hit call is observed, never assumed).
        float dealt = Math.Max(0f, before - after);
        _hits++;
        _dealt += dealt;
        _hitTargets.Add(e.Pointer.ToInt64());
        // The summary window opens at the first hit after the last report.
        if (_hits == 1 && _nextSummary <= now) _nextSummary = now + SummarySeconds;
        Status = $"burning: {damage:0.#} per tick ({_baseSource} x{_damageMultiplier:0.##}), fire, crits " +
                 $"{(_crits ? "on" : "off")}, as {_spell}";
        if (_detailed < DetailedHits)
        {
            _detailed++;
            // This is the ratio of dealt to sent; for example, 20 sent and 30 taken gives x1.5. It
            // is not shown for killing hits, since health stops at 0.
            float mult = damage > 0f ? dealt / damage : 1f;
            ModLog.Info($"Blazing Dash hit '{Clean(e.gameObject.name)}': {damage:0.#} fire damage sent, HP " +
                        $"{before:0.#} -> {after:0.#}" +
                        (Math.Abs(mult - 1f) > 0.05f && after > 0f ? $" (x{mult:0.##})" : "") + ".");
        }
        return true;
    }

    /// <summary>A damage info in the game's own shape: the owner, the credited spell and,
    /// while that works, your stats (for crits); then the damage and the fire element.</summary>
    private PlayerSpellDamageInfo MakeInfo(ulong owner, PlayerStats stats, float damage)
    {
        PlayerSpellDamageInfo info;
        if (_crits)
        {
            try { info = new PlayerSpellDamageInfo(owner, _spell, new IPlayerStats(stats.Pointer)); }
            catch (Exception ex)
            {
                // Crits stay off until a new spell credit turns them back on in SwitchSpell or
                // ChooseSpell.
                _crits = false;
                ModLog.Warn("Blazing Dash: the game's damage info with your stats failed (" + Message(ex) +
                            "); hits go on without crits.");
                info = new PlayerSpellDamageInfo(owner, _spell);
            }
        }
        else info = new PlayerSpellDamageInfo(owner, _spell);
        info.Damage = damage;
        info.Element = ElementType.Fire;
        return info;
    }

    /// <summary>First instant-hit failure: the credited spell isn't acceptable - credit
    /// the wizard's first equipped spell instead, forever after.</summary>
    private bool SwitchSpell(PlayerStats stats, Exception ex)
    {
        _spellSwitched = true;
        try
        {
            var list = stats.GetEquippedSpells();
            if (list == null || list.Count == 0) return false;
            var previous = _spell;
            _spell = list[0];
            _crits = true;
            ModLog.Warn($"Blazing Dash: a fire hit credited to {previous} failed ({Message(ex)}); " +
                        $"crediting {_spell} from now on.");
            return true;
        }
        catch { return false; }
    }

    /// <summary>Chosen once per session: the Trail spell's own DAMAGE stat from the game's
    /// spell configurations, overridable through Dash.BlazingDashDamage.</summary>
    private float BaseDamage()
    {
        float configured = ModConfig.BlazingDashDamage.Value;
        if (configured > 0f) { _baseSource = $"BlazingDashDamage {configured:0.#}"; return configured; }
        // The Trail lookup, or its fallback of 15, is cached for the session with its source label.
        // A positive BlazingDashDamage still overrides it on every call.
        float trail = _trailBase ??= FindTrailBase();
        _baseSource = _trailSource;
        return trail;
    }

    private float FindTrailBase()
    {
        try
        {
            foreach (var cfg in Resources.FindObjectsOfTypeAll<SpellConfiguration>())
            {
                if (cfg == null || cfg.SpellType != SpellType.FIRE_TRAIL) continue;
                var stats = cfg.Stats;
                if (stats == null) continue;
                for (int i = 0; i < stats.Count; i++)
                {
                    var s = stats[i];
                    if (s != null && s.Stat == StatType.DAMAGE && s.Value > 0f)
                    {
                        _trailSource = $"Trail base {s.Value:0.#}";
                        ModLog.Info($"Blazing Dash: base damage per tick = the game's Trail spell " +
                                    $"('{cfg.name}'): {s.Value:0.##}.");
                        return s.Value;
                    }
                }
            }
        }
        catch (Exception ex) { ModLog.Warn("Blazing Dash: reading the Trail spell's damage failed (" + Message(ex) + ")."); }
        _trailSource = $"fallback {FallbackBaseDamage:0}";
        ModLog.Warn($"Blazing Dash: the game's Trail spell wasn't found; using {FallbackBaseDamage:0} damage per tick.");
        return FallbackBaseDamage;
    }

    /// <summary>Your multipliers: Damage and Spell Size from your own stats. The credited
    /// spell and your multipliers are re-read every couple of seconds (a new spell or a bought
    /// item between dashes must count too); the wizard is looked up again while it has no stats.</summary>
    private void RefreshStats(float now)
    {
        // Stats are re-read every 2 s. While no identity is found, every call retries the lookup.
        if (now < _nextStats && _identity != null) return;
        _nextStats = now + StatsSeconds;
        try
        {
            if (_identity == null || _identity.stats == null)
                _identity = FindLocalIdentity();
            var stats = _identity?.stats;
            if (stats == null) return;
            ChooseSpell(stats);
            string damageDetail, sizeDetail;
            // Clamp ranges: Damage multiplier 0.2–50, Spell Size 0.5–4.
            float damage = StatMultiplier(stats, StatType.DAMAGE, 0.2f, 50f, out damageDetail);
            float size = StatMultiplier(stats, StatType.ELEMENT_SIZE, 0.5f, 4f, out sizeDetail);
            // Changes under 0.005 are float noise and aren't logged, and there are at most 12
            // scaling lines per session.
            bool first = !_statsLogged, changed = Math.Abs(damage - _damageMultiplier) > 0.005f
                || Math.Abs(size - _sizeMultiplier) > 0.005f;
            _damageMultiplier = damage;
            _sizeMultiplier = size;
            if ((first || changed) && _statsLogs < 12)
            {
                _statsLogged = true;
                _statsLogs++;
                ModLog.Info($"Blazing Dash scaling: Damage x{damage:0.###} ({damageDetail}), Spell Size x{size:0.###} " +
                            $"({sizeDetail}); {BlazeMath.PerTick(BaseDamage(), damage):0.#} per tick, credited to {_spell}.");
            }
        }
        catch (Exception ex) { ModLog.WarnOnce("blaze-stats", "Blazing Dash: reading your stats failed (" + Message(ex) + "); no Damage % / Spell Size bonus for now."); }
    }

    /// <summary>One stat's multiplier and a human-readable breakdown of its inputs, for the
    /// debug log, with the min/max rules clamping the result.</summary>
    private static float StatMultiplier(PlayerStats stats, StatType type, float min, float max, out string detail)
    {
        detail = "not in your stats";
        var all = stats.GetPlayerStats();
        if (all == null) return 1f;
        for (int i = 0; i < all.Count; i++)
        {
            var s = all[i];
            if (s == null || s.StatType != type) continue;
            var calc = s.StatCalculationType;
            float baseValue = s.BaseValue;
            float value = s.GetValue();
            float modifiers = s.GetSumOfModifiers();
            float raw = BlazeMath.StatMultiplier(calc == StatCalculationType.Multiply, baseValue, value, modifiers);
            float result = BlazeMath.Multiplier(1f, raw, min, max);
            detail = $"{calc}, base {baseValue:0.##}, value {value:0.##}, modifiers {modifiers:0.##}"
                   + (Math.Abs(result - raw) > 0.0001f ? $", {raw:0.##} ignored" : "");
            return result;
        }
        return 1f;
    }

    /// <summary>Hits are credited to the trail, falling back to the first equipped spell (for good
    /// once a failed hit switched the credit), so the numbers match the game's own spell behaviour.</summary>
    private void ChooseSpell(PlayerStats stats)
    {
        var list = stats.GetEquippedSpells();
        if (list == null || list.Count == 0) return;
        var trail = SpellType.FIRE_TRAIL;
        // Trail is credited when equipped, until a failed hit switched the credit (SwitchSpell);
        // otherwise the first equipped spell is.
        var choice = list.Contains(trail) && !_spellSwitched ? trail : list[0];
        if (choice == _spell && _spellChosen) return;
        _spellChosen = true;
        _spell = choice;
        _crits = true;      // a fresh spell credit starts with crits allowed again
        ModLog.Info($"Blazing Dash: fire hits are credited to your {choice} spell" +
                    (choice == SpellType.FIRE_TRAIL ? "" : " (you have no Trail)") + ".");
    }

    /// <summary>The identity of the wizard you play: the first one owned by this client.</summary>
    private static GameplayPlayerIdentity FindLocalIdentity()
    {
        var identityType = Il2CppInterop.Runtime.Il2CppType.Of<GameplayPlayerIdentity>();
        var all = UnityEngine.Object.FindObjectsOfType(identityType, false);
        if (all == null) return null;
        foreach (var obj in all)
        {
            var id = obj?.TryCast<GameplayPlayerIdentity>();
            // IsOwner is true for the identity this client owns, so remote players' wizards are
            // skipped.
            if (id != null && id.IsOwner) return id;
        }
        return null;
    }

    /// <summary>After enough errors the feature switches off for the rest of the
    /// session - with a log line either way.</summary>
    private void Fail(string what, Exception ex)
    {
        _errors++;
        ModLog.Warn($"Blazing Dash: {what} failed ({_errors}/{MaxErrors}): {Message(ex)}");
        if (_errors < MaxErrors) return;
        _off = true;
        // Dropping all patches stops further hits, while the visual trail is left alone.
        _ticks.Clear();
        Status = "off after errors (see the log); the trail still shows";
        ModLog.Error("Blazing Dash damage switched off for this session after repeated errors; the fire trail still shows.");
    }

    /// <summary>
    /// When there is an inner exception, its message carries the underlying cause.
    /// </summary>
    private static string Message(Exception ex) => (ex.InnerException ?? ex).Message;

    private static string Clean(string name)
    {
        // For example, "Goblin(Clone)" and "Goblin (3)" both become "Goblin". paren > 0 keeps a
        // name that starts with " (" whole.
        var n = name.Replace("(Clone)", "").Trim();
        int paren = n.IndexOf(" (", StringComparison.Ordinal);
        return paren > 0 ? n[..paren] : n;
    }

}
