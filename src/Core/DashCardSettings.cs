/*
 * Mutable tuning values that DashCards.Build reads to make the card definitions; a negative stack
 * cap is clamped to zero there, which keeps that card out of every offer.
 */
namespace SpellBrigadeDash.Core;

// Rarities, weights and per-card caps in one place. Host-testable: no Unity types.
public sealed class DashCardSettings
{
    public string UnlockRarity { get; set; } = "Epic";
    public float UnlockWeight { get; set; } = 5f;

    public string ExtraChargeRarity { get; set; } = "Legendary";
    public int ExtraChargeMaxStacks { get; set; } = 2;

    public string QuickRecoveryRarity { get; set; } = "Epic";
    public int QuickRecoveryMaxStacks { get; set; } = 3;

    /// <summary>
    /// Used here only for the Quick Recovery description text; the actual recharge math reads
    /// DashBaseStats.QuickRecoveryPerStack.
    /// </summary>
    public float QuickRecoveryPerStack { get; set; } = 0.25f;

    public string LongStrideRarity { get; set; } = "Epic";
    public int LongStrideMaxStacks { get; set; } = 2;
    public float LongStridePerStack { get; set; } = 0.3f;

    public string BlazingDashRarity { get; set; } = "Legendary";
    /// <summary>
    /// Has no initializer, so it starts at 0.
    /// </summary>
    public float BlazingDashDamage { get; set; }

    public string EtherealStepRarity { get; set; } = "Legendary";

    /// <summary>
    /// Also decides whether Ethereal Step can appear at all: at 0 its cap becomes 0 and the Dash
    /// description drops its health sentence.
    /// </summary>
    public float HealthCostFraction { get; set; } = 0.05f;
}
