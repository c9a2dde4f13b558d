/*
 * Lists the six dash card identifiers, with the base Dash first.
 */
namespace SpellBrigadeDash.Core;

public enum DashCardId
{
    Dash,
    ExtraCharge,
    QuickRecovery,
    LongStride,
    BlazingDash,
    EtherealStep,
}
