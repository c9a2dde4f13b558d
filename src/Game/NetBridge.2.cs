using System;
using System.Collections.Generic;
using System.Linq;

namespace SpellBrigadeDash.Game;

// Co-op awareness. We never load or depend on a networking library. We only inspect the
// assemblies that are already loaded, which keeps the mod working with no network stack
// present at all. No network write reaches another machine.
internal static class NetBridge
{
    // Assembly name to pretty name. The Il2Cpp builds get an "Il2Cpp" prefix.
    private static readonly (string Namespace, string Pretty)[] Known =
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
        foreach (var (ns, pretty) in Known)
        {
            // A loaded assembly "Il2CppMirror" gives "Mirror (Mirror)".
            if (present.Contains(ns) || present.Contains("Il2Cpp" + ns))
                found.Add(pretty + " (" + ns + ")");
        }
        return found.Distinct().ToList();
    }

    // Kept as a named no-op so the public surface for co-op support is in one place. It
    // only logs, once, that each player's own mod protects them while dashing.
    public static void SendDash(float invulnerableSeconds)
    {
        // The duration is not used here. The key makes this a single message however often a dash
        // happens.
        ModLog.InfoOnce("netbridge-pending",
            "Co-op: The Spell Brigade applies damage on each player's own PC, so every player's own mod protects them while dashing.");
    }
}
