/*
 * Small stateless helpers for damage numbers. PerTick multiplies a base damage by a multiplier and
 * floors the result at zero. The other two methods turn a game stat reading into a multiplier
 * against its base value.
 */
using System;

namespace SpellBrigadeDash.Core;

// Pure damage math. No Unity, no game types, so it is independently verifiable with the
// repo-local `dotnet` runtime.
public static class BlazeMath
{
    // Damage delivered on a single damage tick, never negative.
    public static float PerTick(float baseDamage, float multiplier)
    {
        return Math.Max(0f, baseDamage * multiplier);
    }

    // A stat's multiplier: flat additive stats add percent (`1 + statValue/100`), every other
    // stat is `statValue / baseValue`, falling back to `1 + modifiers/100` without a base value.
    public static float StatMultiplier(bool flat, float baseValue, float value, float modifiers)
    {
        if (flat)
        {
            return 1f + value / 100f;
        }
        // The 0.0001 tolerance treats a near-zero base as missing so the division can't blow up;
        // e.g. flat false, base 0, modifiers 20 gives 1.2.
        if (Math.Abs(baseValue) > 0.0001f)
        {
            return value / baseValue;
        }
        return 1f + modifiers / 100f;
    }

    // The game value relative to its base value, or 1 when that ratio is unusable or falls
    // outside [min, max].
    public static float Multiplier(float baseValue, float gameValue, float min, float max)
    {
        if (baseValue <= 0f || float.IsNaN(gameValue) || float.IsInfinity(gameValue))
        {
            return 1f;
        }
        float m = gameValue / baseValue;
        // The negated comparisons also reject a NaN ratio, because every comparison with NaN is
        // false; e.g. base 10, game 25, range [0.5, 2] gives 2.5, which is outside, so 1 is
        // returned.
        if (!(m >= min) || !(m <= max))
        {
            return 1f; // implausible reading - don't bake it in
        }
        return m;
    }
}
