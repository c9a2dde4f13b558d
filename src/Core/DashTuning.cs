/*
 * Base dash stats plus stateless functions that turn them and progress stacks into the dash's live
 * numbers. Each function recomputes from scratch on every call, so results follow stack changes
 * without any invalidation. Speed ties distance to duration. The health cost is split into a
 * fraction from the cards and an amount that depends on current HP.
 */
using System;

namespace SpellBrigadeDash.Core;

// Base dash values, before any card stacks are applied.
public sealed class DashBaseStats
{
    public float Distance { get; set; } = 3f; // world units per dash

    // The dash's active time in seconds.
    public float Duration { get; set; } = 0.12f;

    public int Charges { get; set; } = 2;
    public float RechargeSeconds { get; set; } = 2f; // one charge

    // Invulnerability kept after the dash itself ends.
    public float IFrameGraceSeconds { get; set; } = 0.08f;

    // Each Quick Recovery stack refills charges 25% faster.
    public float QuickRecoveryPerStack { get; set; } = 0.25f;

    // +30% distance per Long Stride stack.
    public float LongStridePerStack { get; set; } = 0.3f;

    // Fraction of max HP each dash costs; Ethereal Step removes the cost.
    public float HealthCostFraction { get; set; } = 0.05f;
}

// Dash tuning and stat derivation. Conversion happens last, from the unmodified base values
// plus stacks, so there is no float drift and no cached multipliers to reset.
public static class DashTuning
{
    public static int MaxCharges(DashBaseStats b, DashProgress p)
    {
        // Locked gives 0 slots, and unlocked guarantees at least 1 even if base charges plus
        // stacks total less; e.g. 2 base charges and 2 Extra Charge stacks give 4.
        return p.Unlocked ? Math.Max(1, b.Charges + p.Stacks(DashCardId.ExtraCharge)) : 0;
    }

    public static float RechargeSeconds(DashBaseStats b, DashProgress p)
    {
        // Stacks speed up recharge linearly: 2 Quick Recovery stacks at 0.25 give 2 / 1.5 ≈ 1.33
        // s. A negative per-stack value counts as 0, so the divisor never drops below 1.
        float per = 1f + Math.Max(0f, b.QuickRecoveryPerStack) * p.Stacks(DashCardId.QuickRecovery);
        return b.RechargeSeconds / per;                   // fewer seconds when Quick Recovery is held
    }

    public static float Distance(DashBaseStats b, DashProgress p)
    {
        // E.g. 3 units with 2 Long Stride stacks at 0.3 gives 3 × 1.6 = 4.8.
        return b.Distance
            * (1f + Math.Max(0f, b.LongStridePerStack) * p.Stacks(DashCardId.LongStride));
    }

    public static float Duration(DashBaseStats b)
    {
        // The 0.01 floor keeps Speed from dividing by zero.
        return Math.Max(0.01f, b.Duration);
    }

    // Derived from distance/duration.
    public static float Speed(DashBaseStats b, DashProgress p)
    {
        // The defaults give 3 / 0.12 = 25 units per second.
        return Distance(b, p) / Duration(b);
    }

    // Active time plus grace.
    public static float InvulnerableSeconds(DashBaseStats b)
    {
        // The defaults give 0.12 + 0.08 = 0.2 s of invulnerability.
        return Duration(b) + Math.Max(0f, b.IFrameGraceSeconds);
    }

    public static bool Blazing(DashProgress p)
    {
        return p.Stacks(DashCardId.BlazingDash) > 0;
    }

    public static float HealthCostFraction(DashBaseStats b, DashProgress p)
    {
        return p.Stacks(DashCardId.EtherealStep) > 0 ? 0f : Math.Max(0f, b.HealthCostFraction);
    }

    // Capped so a dash always leaves at least 1 HP and can't kill.
    public static float HealthCost(float fraction, float currentHp, float maxHp)
    {
        if (fraction <= 0f || maxHp <= 0f || currentHp <= 1f)
        {
            return 0f;
        }
        // E.g. max 100, current 3 and fraction 0.05 give min(5, 2) = 2, which leaves exactly 1 HP;
        // at 1 HP or below the cost is 0.
        return Math.Max(0f, Math.Min(maxHp * fraction, currentHp - 1f));
    }
}
