/*
 * Stands in for co-op dash messaging: invulnerability is applied on each player's own machine, so
 * calling SendDash only logs that fact once and sends nothing.
 */
namespace SpellBrigadeDash.Game;

/// <summary>
/// Co-op notice for dashing.
///
/// Every player applies damage on their own computer, so the layer that actually makes dashing
/// useful -- temporary invulnerability -- just works per-machine with no networking at all; each
/// player's own mod protects them while dashing. Nothing is sent.
/// </summary>
internal static class NetBridge
{
    /// <summary>
    /// Logs once that each player's own mod protects them while dashing; nothing is sent
    /// to the other computers.
    /// </summary>
    public static void SendDash(float invulnerableSeconds)
    {
        // The "netbridge-pending" key makes this message appear once per session, however many
        // dashes call it.
        ModLog.InfoOnce("netbridge-pending", "Co-op: The Spell Brigade applies damage on each player's own PC, " +
            "so every player's own mod protects them while dashing.");
    }
}
