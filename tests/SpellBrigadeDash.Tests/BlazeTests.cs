/*
 * Tests the Blazing Dash card in a sandboxed level, and its two pure helpers, BlazeTicks and
 * BlazeMath. The session tests dash north through enemy 0 and read health after fixed engine run
 * times, so the expected numbers follow from tick length, trail life and damage multiplier. One
 * test uses Harmony prefixes on PlayerSpellDamageInfo's constructors and on Hitbox.Hit to make a
 * hit fail when it is credited to the fire trail. It then checks that later hits are credited to
 * the first equipped spell.
 */
using System.Reflection;
using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class BlazeTests
{
    [Fact]
    public void Blazing_dash_lays_game_fire_that_burns_an_enemy_in_it_once_per_tick() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\n");
        // Damage +50% makes each 10-point tick deal 15, so the goblin goes 100, 85, 70, 55.
        level.Stats.Get(StatType.DAMAGE).modifiers.Add(50f); // Damage +50%: 10 x 1.5 per tick
        DashSystem.Instance.ApplyCard(DashCardId.BlazingDash);
        // Enemy 0 lies on the northward dash path; enemy 1 is off it and stays at 100.
        var (goblin, beside) = (level.Enemies[0].hitbox.HealthContainer, level.Enemies[1].hitbox.HealthContainer);
        EngineHost.KeyDown(KeyCode.W);
        Session.Press(KeyCode.Space, 0.2f);
        EngineHost.KeyUp(KeyCode.W);
        Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == StandInLevel.FireCastEvent);
        var fires = UnityEngine.Object.FindObjectsOfType<FireVisualizer>().Where(f => f != level.Fire).ToList();
        Assert.True(fires.Count >= 3);
        // Each game fire spawned lies on the line x = 0 between the dash start and about 3 units
        // north, and is burning with its effect shown.
        Assert.All(fires, f => Assert.True(f.burning && f.effect.activeSelf && Math.Abs(f.transform.position.x) < 0.01f && f.transform.position.z is > -0.1f and < 3.1f));
        Assert.Equal(85f, goblin.CurrentHealth);
        EngineHost.Run(0.4f);
        // There is no second tick 0.4 s later but there is one by 0.6 s, so the tick falls between
        // those times.
        Assert.Equal(85f, goblin.CurrentHealth);
        EngineHost.Run(0.2f);
        Assert.Equal(70f, goblin.CurrentHealth);
        EngineHost.Run(1f);
        Assert.Equal((55f, 100f), (goblin.CurrentHealth, beside.CurrentHealth)); // three ticks in the trail's 1.5 s
        // Enemy 1 enters the trail only after it has burned out, so its health is unchanged and no
        // fire is still burning.
        level.Enemies[1].transform.position = new Vector3(0f, 0f, 1f); // into the burnt-out trail
        EngineHost.Run(1f);
        Assert.Equal((55f, 100f), (goblin.CurrentHealth, beside.CurrentHealth));
        Assert.True(fires.All(f => !f.burning));
    });

    [Fact]
    public void Blazing_dash_without_game_fire_draws_own_flames_and_uses_configured_damage() => Sandbox.Run(() =>
    {
        // With game fire off, only the level's own FireVisualizer exists and the mod draws
        // SBD_Flame objects instead; damage 7 with no stat bonus leaves 93.
        var level = Session.Start("[Effects]\nGameFireTrail = false\n[Upgrades]\nBlazingDashDamage = 7\n[Debug]\nStartRunWithDash = true\n");
        DashSystem.Instance.ApplyCard(DashCardId.BlazingDash);
        EngineHost.KeyDown(KeyCode.W);
        Session.Press(KeyCode.Space, 0.2f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<FireVisualizer>());
        Assert.True(UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "SBD_Flame") >= 3);
        Assert.Equal(93f, level.Enemies[0].hitbox.HealthContainer.CurrentHealth);
    });

    [Fact]
    public void Blazing_dash_keeps_the_first_equipped_spell_once_a_trail_credited_hit_failed() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Dash]\nRechargeSeconds = 1\n[Debug]\nStartRunWithDash = true\n");
        // Magic Missile is first in equippedSpells and the fire trail second.
        level.Stats.equippedSpells.Add(SpellType.FIRE_TRAIL); // Trail equipped, Magic Missile first
        // Credit records the spell type each PlayerSpellDamageInfo is built with, and RefuseTrail
        // makes Hitbox.Hit throw while that type is the fire trail.
        var harmony = new HarmonyLib.Harmony("tests.refuse-trail");
        foreach (var ctor in typeof(PlayerSpellDamageInfo).GetConstructors())
            harmony.Patch(ctor, prefix: new(typeof(BlazeTests).GetMethod(nameof(Credit), BindingFlags.NonPublic | BindingFlags.Static)));
        harmony.Patch(typeof(Hitbox).GetMethod("Hit"), prefix: new(typeof(BlazeTests).GetMethod(nameof(RefuseTrail), BindingFlags.NonPublic | BindingFlags.Static)));
        DashSystem.Instance.ApplyCard(DashCardId.BlazingDash);
        var goblin = level.Enemies[0].hitbox.HealthContainer;
        EngineHost.KeyDown(KeyCode.W);
        Session.Press(KeyCode.Space, 2.5f); // the first hit fails; Magic Missile is credited from then on
        EngineHost.KeyUp(KeyCode.W);
        // After the failed first hit, the ticks credited to Magic Missile take the goblin from 100
        // to 80, then to 50 on the second pass; the failure text never reaches the log.
        Assert.Equal(80f, goblin.CurrentHealth);
        EngineHost.KeyDown(KeyCode.S);
        Session.Press(KeyCode.Space, 1.5f); // back through the goblin, after the stats were read again
        EngineHost.KeyUp(KeyCode.S);
        Assert.Equal(50f, goblin.CurrentHealth);
        Assert.DoesNotContain("hitting an enemy failed", Session.Log);
    });

    /// <summary>
    /// Shared by the two prefixes: the spell type from the last constructor call decides whether
    /// the next Hit throws.
    /// </summary>
    private static SpellType _credited;
    private static void Credit(SpellType spellType) => _credited = spellType;
    private static void RefuseTrail()
    {
        if (_credited == SpellType.FIRE_TRAIL) throw new InvalidOperationException("this spell can't be credited");
    }

    [Fact]
    public void BlazeTicks_hits_once_per_tick_and_only_in_live_fire()
    {
        // With a 0.5 s tick, flames are circles with an end time, and TryHit allows one hit per
        // enemy per tick.
        var t = new BlazeTicks(0.5f);
        t.AddFlame(0f, 0f, 1f, until: 2f);
        t.AddFlame(5f, 0f, -1f, until: 9f); // a negative radius is a point
        // The touch test includes equality: 1.5 apart equals radius 1 plus 0.5, while 1.6 is too
        // far.
        Assert.True(t.InFlame(1.5f, 0f, 0.5f, 1f));   // circles just touching
        Assert.False(t.InFlame(1.6f, 0f, 0.5f, 1f));
        Assert.False(t.InFlame(0f, 0f, 0.5f, 2f));    // faded at its end, before any prune
        // The point flame at (5, 0) reaches only as far as the query radius: 0.5 away hits, 0.6
        // misses.
        Assert.True(t.InFlame(5f, 0.5f, 0.5f, 2f));
        Assert.False(t.InFlame(5f, 0.6f, 0.5f, 2f));
        // The tick gap is inclusive: 1.49 is only 0.49 after the hit at 1 and fails, while 1.5 is
        // a full 0.5 and passes.
        Assert.True(t.TryHit(1, 1f));
        Assert.False(t.TryHit(1, 1.49f));
        Assert.True(t.TryHit(2, 1.2f));                 // per enemy
        Assert.True(t.TryHit(1, 1.5f));
        // Prune at 1.9 keeps both flames (ends 2 and 9); at 2 it drops the first, so a flame whose
        // end equals the prune time goes.
        t.Prune(1.9f);
        Assert.Equal(2, t.FlameCount);
        Assert.False(t.TryHit(1, 1.95f));               // a record under a tick old survives Prune
        t.Prune(2f);
        Assert.Equal(1, t.FlameCount);
        // Clear also drops hit records: enemy 2, last hit at 1.2, may hit again at 1.3.
        t.Clear();
        Assert.Equal(0, t.FlameCount);
        Assert.True(t.TryHit(2, 1.3f));
        // A negative tick length lets every TryHit succeed, even at the same instant.
        var never = new BlazeTicks(-1f);
        Assert.True(never.TryHit(1, 0f) && never.TryHit(1, 0f));
    }

    [Fact]
    public void BlazeMath_scales_damage_by_stats_and_rejects_implausible_ratios()
    {
        // PerTick multiplies base by the multiplier, and a negative multiplier gives 0 damage.
        Assert.Equal(15f, BlazeMath.PerTick(10f, 1.5f));
        Assert.Equal(0f, BlazeMath.PerTick(10f, -2f));
        Assert.Equal(1.5f, BlazeMath.StatMultiplier(true, 0f, 50f, 0f));
        Assert.Equal(2f, BlazeMath.StatMultiplier(false, 5f, 10f, 99f));
        Assert.Equal(1.2f, BlazeMath.StatMultiplier(false, 0f, 10f, 20f), 5);
        // Multiplier accepts the ratio 20/10 = 2, which lies within 0.5 to 2. The ratios 25/10 =
        // 2.5 and 4/10 = 0.4 fall outside, and these, a zero base, NaN and infinity all give 1.
        Assert.Equal(2f, BlazeMath.Multiplier(10f, 20f, 0.5f, 2f));
        foreach (var (b, g) in new[] { (10f, 25f), (10f, 4f), (0f, 5f), (10f, float.NaN), (10f, float.PositiveInfinity) })
            Assert.Equal(1f, BlazeMath.Multiplier(b, g, 0.5f, 2f));
    }
}
