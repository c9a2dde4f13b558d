/*
 * Immutable description of one offerable card, holding the display text, rarity and stack cap that
 * DashCards.Build fills in; DashCards.IsAvailable reads Id and MaxStacks to decide whether the
 * card is still offered.
 */
namespace SpellBrigadeDash.Core;

// A card as the picker sees it - rarity, weight and per-card caps come from DashCardSettings.
public sealed class DashCardDef
{
    public DashCardDef(DashCardId id, string title, string description, string rarity,
        int maxStacks, float weight)
    {
        Id = id;
        Title = title;
        Description = description;
        Rarity = rarity;
        MaxStacks = maxStacks;
        Weight = weight;
    }

    public DashCardId Id { get; }
    public string Title { get; }
    public string Description { get; }

    // "Common" / "Rare" / "Epic" / "Legendary".
    public string Rarity { get; }

    // The card disappears from the offer once the player holds this many stacks.
    public int MaxStacks { get; }

    /// <summary>
    /// Stored as given; Build gives the Dash card the configured unlock weight and every other card
    /// 1.
    /// </summary>
    public float Weight { get; }
}
