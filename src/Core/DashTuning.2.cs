namespace SpellBrigadeDash.Core;

using System;

/// <summary>
/// Derived dash stats: base numbers from DashBaseStats, scaled by card stacks from DashProgress.
/// </summary>
public static class DashTuning
{
    public static int MaxCharges(DashBaseStats b, DashProgress p)
    {
        // Locked means no charges. Once unlocked there is at least 1, even if base plus cards is
        // zero or below.
        if (!p.Unlocked) return 0;
        return Math.Max(1, b.Charges + p.Stacks(DashCardId.ExtraCharge));
    }

    /// <summary>Seconds per charge. Quick Recovery raises charge SPEED: each stack adds
    /// <c>QuickRecoveryPerStack</c> of it.</summary>
    public static float RechargeSeconds(DashBaseStats b, DashProgress p)
    {
        // A negative per-stack value is clamped to 0. Example: base 3 s, 0.25 per stack, 2 stacks
        // gives speed 1.5, so 2 s per charge.
        float speed = 1f + Math.Max(0f, b.QuickRecoveryPerStack) * p.Stacks(DashCardId.QuickRecovery);
        return b.RechargeSeconds / speed;
    }

    /// <summary>
    /// Example: distance 5, 0.2 per stack, 2 stacks gives 5 × 1.4 = 7.
    /// </summary>
    public static float Distance(DashBaseStats b, DashProgress p) =>
        b.Distance * (1f + Math.Max(0f, b.LongStridePerStack) * p.Stacks(DashCardId.LongStride));

    /// <summary>
    /// The 0.01 s floor keeps Speed from dividing by zero.
    /// </summary>
    public static float Duration(DashBaseStats b) => Math.Max(0.01f, b.Duration);

    public static float Speed(DashBaseStats b, DashProgress p) => Distance(b, p) / Duration(b);

    /// <summary>
    /// Invulnerability lasts the whole dash plus a grace period. Negative grace counts as 0.
    /// </summary>
    public static float InvulnerableSeconds(DashBaseStats b) => Duration(b) + Math.Max(0f, b.IFrameGraceSeconds);

    public static bool Blazing(DashProgress p) => p.Stacks(DashCardId.BlazingDash) > 0;

    /// <summary>The fraction of max health a dash costs. Ethereal Step removes it.
    /// A dash can never deliberately kill — <see cref="HealthCost"/> also leaves at least 1 HP.</summary>
    public static float HealthCostFraction(DashBaseStats b, DashProgress p)
    {
        // Ethereal Step zeroes the cost whatever the base fraction is.
        if (p.Stacks(DashCardId.EtherealStep) > 0) return 0f;
        return Math.Max(0f, b.HealthCostFraction);
    }

    /// <summary>The HP a dash removes: the fraction of <paramref name="maxHp"/>, capped so the wizard is left at
    /// 1 HP.</summary>
    public static float HealthCost(float fraction, float currentHp, float maxHp)
    {
        // At 1 HP or less nothing is taken.
        if (fraction <= 0f || maxHp <= 0f || currentHp <= 1f) return 0f;
        // Example: fraction 0.1, max 100, current 5 gives min(10, 4) = 4, which leaves 1 HP.
        return Math.Max(0f, Math.Min(maxHp * fraction, currentHp - 1f));
    }
}
