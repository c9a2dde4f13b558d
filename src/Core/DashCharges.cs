/*
 * Models a segmented charge bar as a count of full segments plus the fractional refill of the next
 * one. TryConsume spends a charge, Tick advances the refill and can complete several segments, and
 * SetMax resizes the bar. SegmentFill exposes the state of each segment for drawing. Only one
 * segment refills at a time, always the one at index Full.
 */
using System;

namespace SpellBrigadeDash.Core;

// The dash charges: a bar of N segments. Spending one drains the rightmost full segment;
// the freed slot refills on its own timer. Pure state - no Unity - so it runs under the
// repo-local dotnet runtime.
public sealed class DashCharges
{
    public DashCharges(int max, float rechargeSeconds)
    {
        Max = Math.Max(0, max);
        // A new bar starts with every slot full.
        Full = Max;
        RechargeSeconds = rechargeSeconds;
    }

    // Slots in the bar (0 = no dash card held).
    public int Max { get; private set; }

    // Charges ready to spend.
    public int Full { get; private set; }

    // 0..1 progress of the slot currently refilling (index Full, when not full).
    public float Progress { get; private set; }

    public float RechargeSeconds { get; set; }

    public bool IsFull => Full >= Max;
    public bool CanDash => Full > 0;

    // Growing leaves the new slots to refill; shrinking clamps the full charges.
    public void SetMax(int max)
    {
        // Growing from 2 to 3 slots with Full at 2 leaves Full at 2, so the new third slot refills
        // from the current Progress.
        max = Math.Max(0, max);
        Max = max;
        if (Full > Max)
        {
            Full = Max;
        }
        // Clearing progress once full keeps a stale partial refill from carrying into the next
        // refill.
        if (IsFull)
        {
            Progress = 0f;
        }
    }

    // Spends one charge; false when the bar is empty.
    public bool TryConsume()
    {
        if (Full <= 0)
        {
            return false;
        }
        // Progress is left untouched, so any refill in flight simply continues at the new index
        // Full; spending from a full bar starts that refill at 0.
        Full--;
        return true;
    }

    // Refills the slot being rebuilt while below full; returns how many charges came
    // back whole this tick.
    public int Tick(float deltaSeconds)
    {
        if (Max <= 0 || IsFull)
        {
            Progress = 0f;
            return 0;
        }
        if (deltaSeconds <= 0f)
        {
            return 0;
        }
        // A non-positive recharge time means an instant refill of every missing slot in one tick.
        if (RechargeSeconds <= 0f)
        {
            int gained = Max - Full;
            Full = Max;
            Progress = 0f;
            return gained;
        }
        // The loop lets one long tick finish several slots; e.g. RechargeSeconds 2, Progress 0.5
        // and delta 3 give 2.0, which returns two charges and leaves Progress at 0 if two slots
        // were missing.
        Progress += deltaSeconds / RechargeSeconds;
        int completed = 0;
        while (Progress >= 1f && Full < Max)
        {
            Progress -= 1f;
            Full++;
            completed++;
        }
        // Any leftover progress past the last slot is discarded.
        if (IsFull)
        {
            Progress = 0f;
        }
        return completed;
    }

    // 0..1 fill of one segment: full slots 1, the recharging slot `Progress`, later slots 0.
    public float SegmentFill(int index)
    {
        if (index < 0 || index >= Max)
        {
            return 0f;
        }
        if (index < Full)
        {
            return 1f;
        }
        return index == Full ? Progress : 0f;
    }

    // Fills every slot at once.
    public void RefillAll()
    {
        Full = Max;
        Progress = 0f;
    }
}
