/*
 * Fixed mapping from each dash card to two stock stat names, one from ShopStat and one from
 * RestStat, plus two stock stat name lists. Both lookups are switch expressions over the card
 * enum, and an id outside the six cards throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;

namespace SpellBrigadeDash.Core;

// Which stock stat names each dash card is paired with, plus the stock stat name lists.
public static class ShopCarriers
{
    public static readonly IReadOnlyList<string> AnalyticsStats = new[]
    {
        "Damage", "Range", "FireRate", "LifeTime", "DamageTickRate", "Size",
        "MovementSpeed", "MaxHealth", "Luck", "XPGain", "PickupRadius",
        "CriticalChance", "CriticalDamage", "Armor", "Dodge", "HealthRegeneration",
    };

    /// <summary>
    /// Matches AnalyticsStats except that Range, LifeTime and DamageTickRate are absent.
    /// </summary>
    public static readonly IReadOnlyList<string> RealCardStats = new[]
    {
        "Armor", "CriticalChance", "CriticalDamage", "Damage", "Dodge", "FireRate",
        "HealthRegeneration", "Luck", "MaxHealth", "MovementSpeed", "PickupRadius",
        "Size", "XPGain",
    };

    /// <summary>
    /// The six names are all distinct, and none of them appears in either list above.
    /// </summary>
    public static string RestStat(DashCardId card)
    {
        return card switch
        {
            DashCardId.Dash => "HealOnDodge",
            DashCardId.ExtraCharge => "HealOnLevelUp",
            DashCardId.QuickRecovery => "XPGainOnDamageTaken",
            DashCardId.LongStride => "DropChance",
            DashCardId.BlazingDash => "GoldGain",
            DashCardId.EtherealStep => "HealthPercentageOnRevive",
            _ => throw new ArgumentOutOfRangeException(nameof(card), card, null),
        };
    }

    /// <summary>
    /// Dash and EtherealStep both map to "Dodge", so this mapping is not one-to-one; every name it
    /// returns appears in AnalyticsStats, and Range, LifeTime and DamageTickRate are not in
    /// RealCardStats.
    /// </summary>
    public static string ShopStat(DashCardId card)
    {
        return card switch
        {
            DashCardId.Dash => "Dodge",
            DashCardId.ExtraCharge => "Range",
            DashCardId.QuickRecovery => "LifeTime",
            DashCardId.LongStride => "DamageTickRate",
            DashCardId.BlazingDash => "MovementSpeed",
            DashCardId.EtherealStep => "Dodge",
            _ => throw new ArgumentOutOfRangeException(nameof(card), card, null),
        };
    }
}
