/*
 * Holds a stack count for each card in a dictionary and raises Changed after every mutation, so
 * listeners can recompute derived stats. A card with no entry reads as zero stacks, and the unlock
 * check relies on that.
 */
using System;
using System.Collections.Generic;

namespace SpellBrigadeDash.Core;

// The player's dash card stacks. Dash stores the unlock; other cards store stacks. Derived
// stats are computed from base values plus these stacks rather than mutating the base values.
// Pure state - no Unity - so it runs under the repo-local dotnet runtime.
public sealed class DashProgress
{
    private readonly Dictionary<DashCardId, int> _stacks = new();

    public event Action? Changed;

    public bool Unlocked => Stacks(DashCardId.Dash) > 0;

    public int Stacks(DashCardId id)
    {
        return _stacks.TryGetValue(id, out int count) ? count : 0;
    }

    // Adds one stack of the card.
    public void Apply(DashCardId id)
    {
        // No cap is enforced here; caps only apply when cards are offered, in
        // DashCards.IsAvailable.
        _stacks[id] = Stacks(id) + 1;
        Changed?.Invoke();
    }

    // Removes the dash unlock, keeping the other stacks.
    public void Lock()
    {
        // Unlocked reads only the Dash count, so removing that key locks the dash while Extra
        // Charge and the other stacks survive for a later unlock.
        _stacks.Remove(DashCardId.Dash);
        Changed?.Invoke();
    }

    // Full reset of every stack.
    public void Reset()
    {
        _stacks.Clear();
        // Changed fires even when nothing was stored.
        Changed?.Invoke();
    }

    public override string ToString()
    {
        var parts = new List<string>();
        // Iterates the enum in declaration order, producing text such as "Dashx1, LongStridex2".
        foreach (DashCardId id in Enum.GetValues(typeof(DashCardId)))
        {
            int n = Stacks(id);
            if (n > 0)
            {
                parts.Add($"{id}x{n}");
            }
        }
        return parts.Count == 0 ? "(none)" : string.Join(", ", parts);
    }
}
