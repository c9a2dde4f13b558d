namespace SpellBrigadeDash.Core;

using System;
using System.Collections.Generic;

/// <summary>
/// Which player stat each dash card's effect is carried on.
/// </summary>
public static class ShopCarriers
{
    /// <summary>
    /// The stat that really stores the card's effect.
    /// </summary>
    public static string RestStat(DashCardId card) => card switch
    {
        DashCardId.Dash => "HealOnDodge",
        DashCardId.ExtraCharge => "HealOnLevelUp",
        DashCardId.QuickRecovery => "XPGainOnDamageTaken",
        DashCardId.LongStride => "DropChance",
        DashCardId.BlazingDash => "GoldGain",
        DashCardId.EtherealStep => "HealthPercentageOnRevive",
        _ => throw new ArgumentOutOfRangeException(nameof(card), card, null),
    };

    /// <summary>
    /// The stat whose display name stands in for the card on screen.
    /// </summary>
    public static string ShopStat(DashCardId card) => card switch
    {
        DashCardId.Dash => "Dodge",
        DashCardId.ExtraCharge => "Range",
        DashCardId.QuickRecovery => "LifeTime",
        DashCardId.LongStride => "DamageTickRate",
        DashCardId.BlazingDash => "MovementSpeed",
        DashCardId.EtherealStep => "Dodge",
        _ => throw new ArgumentOutOfRangeException(nameof(card), card, null),
    };

    /// <summary>The 16 stat display names the analytics screen lists.</summary>
    public static readonly IReadOnlyList<string> AnalyticsStats = new[]
    {
        "Damage", "Range", "FireRate", "LifeTime", "DamageTickRate", "Size", "MovementSpeed",
        "MaxHealth", "Luck", "XPGain", "PickupRadius", "CriticalChance", "CriticalDamage",
        "Armor", "Dodge", "HealthRegeneration",
    };

    /// <summary>The 13 stat display names real cards carry.</summary>
    public static readonly IReadOnlyList<string> RealCardStats = new[]
    {
        "Armor", "CriticalChance", "CriticalDamage", "Damage", "Dodge", "FireRate",
        "HealthRegeneration", "Luck", "MaxHealth", "MovementSpeed", "PickupRadius", "Size", "XPGain",
    };
}
