/*
 * Checks the pure rule types without a game session: DashCharges bookkeeping, DashTuning formulas,
 * BodyPick ranking, RemoteDashDetector edges, and the key-path and list parsing used by the input
 * backend and config.
 */
using SpellBrigadeDash.Controls;
using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;
using static SpellBrigadeDash.Core.BodyPick;
using V = System.Numerics.Vector3;

namespace SpellBrigadeDash.Tests;

public class CoreRuleTests
{
    [Fact]
    public void DashCharges_spend_refill_one_slot_at_a_time_and_resize()
    {
        // Two slots of 2 s each, and refilling works on one slot at a time.
        var c = new DashCharges(2, 2f);
        Assert.True(c.TryConsume() && c.TryConsume());
        Assert.False(c.TryConsume());
        // 1 s fills slot 0 half way while slot 1 stays at 0. Tick returns how many slots it
        // completed in that call.
        Assert.Equal(0, c.Tick(1f));
        Assert.Equal((0.5f, 0f), (c.SegmentFill(0), c.SegmentFill(1)));
        Assert.Equal(1, c.Tick(2f));              // one slot whole, the next half way
        Assert.Equal((1, 0.5f), (c.Full, c.SegmentFill(1)));
        c.TryConsume();
        // The half-filled slot holds 1 s, and 4.5 s more makes 5.5 s. That is enough for both
        // slots (4 s), and the extra 1.5 s is discarded rather than kept.
        Assert.Equal(2, c.Tick(4.5f));            // one long tick completes both, leftover dropped
        Assert.Equal((2, 0f), (c.Full, c.Progress));

        c.SetMax(3);                              // a new slot refills
        // Growing Max keeps Full, so the new slot starts empty and has to recharge.
        Assert.Equal((2, false), (c.Full, c.IsFull));
        c.Tick(1f);
        c.SetMax(1);                              // shrinking clamps and drops the partial refill
        Assert.Equal((1, 1, 0f), (c.Max, c.Full, c.Progress));
        c.SetMax(3);
        c.RechargeSeconds = 0f;
        // Full was 1 of 3, so the instant tick completes two slots. The return counts completions,
        // not the new total.
        Assert.Equal(2, c.Tick(0.01f));           // no recharge time: instant
        Assert.Equal(0, new DashCharges(0, 1f).Tick(5f));
    }

    [Fact]
    public void DashTuning_derives_charges_recharge_distance_iframes_and_a_cost_that_never_kills()
    {
        var b = new DashBaseStats { Charges = 0 };
        var p = new DashProgress();
        Assert.Equal(0, DashTuning.MaxCharges(b, p));          // locked
        p.Apply(DashCardId.Dash);
        // Unlocking raises a base of 0 to one slot.
        Assert.Equal(1, DashTuning.MaxCharges(b, p));          // at least one once unlocked
        b.Charges = 2;
        p.Apply(DashCardId.ExtraCharge);
        p.Apply(DashCardId.QuickRecovery);
        p.Apply(DashCardId.QuickRecovery);
        p.Apply(DashCardId.LongStride);
        p.Apply(DashCardId.LongStride);
        Assert.Equal(3, DashTuning.MaxCharges(b, p));
        Assert.Equal(2f / 1.5f, DashTuning.RechargeSeconds(b, p), 0.0001f);
        Assert.Equal(4.8f, DashTuning.Distance(b, p), 0.0001f);
        // Speed is distance over duration: 4.8 / 0.12 s = 40.
        Assert.Equal(40f, DashTuning.Speed(b, p), 0.001f);
        b.QuickRecoveryPerStack = -1f;
        // A negative per-stack value is ignored, leaving the base 2 s.
        Assert.Equal(2f, DashTuning.RechargeSeconds(b, p));
        b.IFrameGraceSeconds = -1f;
        // Negative grace counts as zero, leaving only the 0.12 s of the dash itself.
        Assert.Equal(0.12f, DashTuning.InvulnerableSeconds(b), 0.0001f);
        b.Duration = 0f;
        Assert.Equal(0.01f, DashTuning.Duration(b));

        Assert.Equal(0.05f, DashTuning.HealthCostFraction(b, p));
        Assert.Equal(5f, DashTuning.HealthCost(0.05f, 100f, 100f), 0.0001f);
        // 5% of 100 is 5, but at 3 HP the cost is capped at 3 - 1 = 2.
        Assert.Equal(2f, DashTuning.HealthCost(0.05f, 3f, 100f), 0.0001f);   // leaves 1 HP
        Assert.Equal(0f, DashTuning.HealthCost(0.05f, 1f, 100f));
        p.Apply(DashCardId.EtherealStep);
        Assert.Equal(0f, DashTuning.HealthCostFraction(b, p));
    }

    [Fact]
    public void BodyPick_drops_spell_ui_and_empty_bodies_then_ranks_kind_before_size()
    {
        static int Best(params Candidate[] c) => BodyPick.Best(c);
        // Candidates are (kind, size, flag). Kind outranks size, so the small sprite at index 1
        // beats the larger mesh.
        Assert.Equal(1, Best(new(Kind.Mesh, 5f, false), new(Kind.Sprite, 1f, false)));
        Assert.Equal(1, Best(new(Kind.Sprite, 9f, false), new(Kind.Skinned, 1f, false)));
        // A flagged candidate is dropped even when it is larger. Within one kind the larger size
        // wins, and ties keep the earlier index.
        Assert.Equal(1, Best(new(Kind.Sprite, 2f, true), new(Kind.Sprite, 1f, false)));
        Assert.Equal(1, Best(new(Kind.Sprite, 1f, false), new(Kind.Sprite, 2f, false)));
        Assert.Equal(0, Best(new(Kind.Sprite, 1f, false), new(Kind.Sprite, 1f, false)));
        // Returns -1 when nothing survives the filters or when there are no candidates.
        Assert.Equal(-1, Best(new(Kind.Skinned, 0f, false), new(Kind.Mesh, 3f, true)));
        Assert.Equal(-1, Best());
    }

    [Fact]
    public void RemoteDashDetector_fires_once_per_burst_and_ignores_teleports()
    {
        var d = new RemoteDashDetector();   // 15 u/s over 0.1 s, jumps over 9 ignored
        bool See(long id, float x, float t) => d.Observe(id, new V(x, 0f, 0f), t);
        Assert.False(See(1, 0f, 0f));
        // 2 units in 0.1 s is 20 u/s, over 15, so this is a rising edge. The next 20 u/s sample
        // reports nothing, because only the change from slow to fast counts.
        Assert.True(See(1, 2f, 0.1f));      // 20 u/s
        Assert.False(See(1, 5f, 0.25f));    // still fast: no new edge
        Assert.False(See(1, 5f, 0.5f));     // stopped
        Assert.True(See(1, 8f, 0.65f));     // a new burst

        Assert.False(See(2, 0f, 0f));
        // A 20 unit jump passes the 9 unit limit and restarts tracking at the new place.
        Assert.False(See(2, 20f, 0.1f));    // a respawn, not travel
        Assert.True(See(2, 21.5f, 0.16f));  // measured from the new place: 25 u/s
    }

    [Fact]
    public void Key_paths_become_KeyCodes_and_pretty_names_and_lists_split_clean()
    {
        // Only the key name after the device path counts: digits map to Alpha keys and numpad to
        // Keypad. Empty or non-keyboard names give None.
        Assert.Equal(KeyCode.F9, LegacyInputBackend.ToKeyCode("<Keyboard>/f9"));
        Assert.Equal(KeyCode.Alpha1, LegacyInputBackend.ToKeyCode("<Keyboard>/1"));
        Assert.Equal(KeyCode.Keypad7, LegacyInputBackend.ToKeyCode("<Keyboard>/numpad7"));
        Assert.Equal(KeyCode.LeftControl, LegacyInputBackend.ToKeyCode("<Keyboard>/leftCtrl"));
        Assert.Equal(KeyCode.Space, LegacyInputBackend.ToKeyCode(" Space "));
        Assert.Equal(KeyCode.None, LegacyInputBackend.ToKeyCode("<Keyboard>/"));
        Assert.Equal(KeyCode.None, LegacyInputBackend.ToKeyCode("<Gamepad>/buttonSouth"));

        Assert.Equal("Space", ModConfig.PrettyKey("<Keyboard>/space"));
        Assert.Equal("Left Shoulder", ModConfig.PrettyKey("<Gamepad>/leftShoulder"));
        Assert.Equal("Numpad 1", ModConfig.PrettyKey("<Keyboard>/numpad1"));
        Assert.Equal("F9", ModConfig.PrettyKey("F9"));
        Assert.Equal("(none)", ModConfig.PrettyKey("<Keyboard>/"));

        // Entries are trimmed and blanks are dropped. The optional argument sets the separator.
        Assert.Equal(new[] { "enemy", "mob" }, ModConfig.SplitList(" enemy, ,mob "));
        Assert.Empty(ModConfig.SplitList(""));
        Assert.Equal(new[] { "A:B", "C:D" }, ModConfig.SplitList("A:B; C:D", ';'));
    }
}
