/*
 * Stands in for co-op dash messaging: invulnerability is applied on each player's own machine, so
 * calling SendDash only logs that fact once and sends nothing. DetectLibraries names the networking
 * libraries already loaded, for the discovery report.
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
    // Assembly name to pretty name. The Il2Cpp builds get an "Il2Cpp" prefix.
    private static readonly (string Assembly, string Pretty)[] Known =
    {
        ("Mirror",                              "Mirror"),
        ("FishNet.Runtime",                     "FishNet"),
        ("Unity.Netcode.Runtime",               "Unity Netcode for GameObjects"),
        ("PhotonUnityNetworking",               "Photon PUN 2"),
        ("PhotonRealtime",                      "Photon Realtime"),
        ("Fusion.Runtime",                      "Photon Fusion"),
        ("Fusion.Unity",                        "Photon Fusion"),
        ("com.rlabrecque.steamworks.net",       "Steamworks.NET"),
        ("Facepunch.Steamworks.Win64",          "Facepunch.Steamworks"),
        ("Unity.Networking.Transport",          "Unity Transport"),
        ("Coherence.Core",                      "coherence"),
        ("Netick",                              "Netick"),
        ("Epic.OnlineServices",                 "Epic Online Services"),
        ("HeathenEngineering.SteamworksIntegration", "Heathen Steamworks"),
        ("Purrnet",                             "PurrNet"),
        ("PurrNet",                             "PurrNet"),
    };

    /// <summary>
    /// Each entry matches case-insensitively against both the plain name and the "Il2Cpp"-prefixed
    /// name. Entries with the same pretty name still show separately because the text includes the
    /// assembly name.
    /// </summary>
    public static List<string> DetectLibraries()
    {
        var present = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetName().Name ?? "")
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var found = new List<string>();
        foreach (var (assembly, pretty) in Known)
        {
            // A loaded assembly "Il2CppMirror" gives "Mirror (Mirror)".
            if (present.Contains(assembly) || present.Contains("Il2Cpp" + assembly))
                found.Add(pretty + " (" + assembly + ")");
        }
        return found.Distinct().ToList();
    }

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
