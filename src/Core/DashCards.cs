/*
 * Turns settings into a fixed list of six card definitions and filters them against a player's
 * progress. The Dash card is the gate: until it is held, only Dash is offered. Once Dash is held
 * it drops out of the offer, and every other card is offered until it reaches its cap.
 * Descriptions embed percentages from the settings so the wording follows the tuning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpellBrigadeDash.Core;

// The catalog of dash cards and their titles/descriptions. Everything here is pure data
// over primitives, so it runs under the repo-local `dotnet` runtime.
public static class DashCards
{
    // Card definitions built from the settings. The HP-cost sentence of the Dash card only
    // appears while a dash actually costs health.
    public static IReadOnlyList<DashCardDef> Build(DashCardSettings s)
    {
        // With the default fraction of 0.05 the sentence reads "costs 5% of your max HP".
        string dashBase = s.HealthCostFraction > 0f
            ? "Press Space (or LB) to dash a short distance. You can't be hit while dashing, but each dash costs " + Percent(s.HealthCostFraction) + " of your max HP."
            : "Press Space (or LB) to dash a short distance. You can't be hit while dashing.";
        return new List<DashCardDef>
        {
            new DashCardDef(DashCardId.Dash, "Dash", dashBase,
                s.UnlockRarity, maxStacks: 1, s.UnlockWeight),
            new DashCardDef(DashCardId.ExtraCharge, "+1 Dash Charge",
                "Your dash bar gains another segment.",
                s.ExtraChargeRarity, Math.Max(0, s.ExtraChargeMaxStacks), 1f),
            new DashCardDef(DashCardId.QuickRecovery, "Quick Recovery",
                "Dash charges refill " + Percent(s.QuickRecoveryPerStack) + " faster.",
                s.QuickRecoveryRarity, Math.Max(0, s.QuickRecoveryMaxStacks), 1f),
            new DashCardDef(DashCardId.LongStride, "Long Stride",
                "Your dash travels " + Percent(s.LongStridePerStack) + " farther.",
                s.LongStrideRarity, Math.Max(0, s.LongStrideMaxStacks), 1f),
            new DashCardDef(DashCardId.BlazingDash, "Blazing Dash",
                "Your dash leaves a trail of fire that burns enemies.",
                s.BlazingDashRarity, maxStacks: 1, 1f),
            new DashCardDef(DashCardId.EtherealStep, "Ethereal Step",
                "Your dash no longer costs health.",
                s.EtherealStepRarity,
                s.HealthCostFraction > 0f ? 1 : 0, 1f),
        };
    }

    // Whether a card may be offered given current progress (its cap).
    public static bool IsAvailable(DashCardDef card, DashProgress progress)
    {
        // A cap of zero or less, such as Ethereal Step when dashes cost no health, hides the card
        // in every state.
        if (card.MaxStacks <= 0)
        {
            return false;
        }
        // Worked example: with Dash held and Long Stride at 2 stacks against a cap of 2, the check
        // 2 < 2 fails and Long Stride is no longer offered.
        return card.Id == DashCardId.Dash
            ? !progress.Unlocked
            : progress.Unlocked && progress.Stacks(card.Id) < card.MaxStacks;
    }

    public static IEnumerable<DashCardDef> Available(IEnumerable<DashCardDef> cards, DashProgress progress)
    {
        // Where is lazy, so availability is judged against progress as it stands when the result
        // is enumerated, not when this method is called.
        return cards.Where(c => IsAvailable(c, progress));
    }

    // 0.25 -> "25%", 0.05 -> "5%".
    private static string Percent(float v)
    {
        // Math.Round on a double rounds halves to even: 0.3 gives "30%", and 0.125 (12.5) gives
        // "12%".
        return $"{Math.Round(v * 100f)}%";
    }
}
