using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>
/// The game's own effects reused for the dash: the teleport sparkle burst, played at the wizard
/// once per dash, and the fast-running speed lines, a copy under the mod's effects root switched on
/// for the dash. Both are ParticleSystems found by name, first under the wizard, then anywhere in
/// the scene. Nothing here throws; Status says what was found.
/// </summary>
internal static class GameFx
{
    // Matched against object names lower-cased without spaces, '_' or '-'; earlier hints win.
    private static readonly string[] BurstHints = { "teleportburst", "teleport" };
    private static readonly string[] LineHints = { "speedlines", "speedline" };

    private static string _burst = "not used yet", _lines = "not used yet";
    private static ParticleSystem? _linesCopy;
    private static long _linesFor;
    /// <summary>The copy's offset from the wizard's root (zero when the original was not on the wizard).</summary>
    private static Vector3 _linesOffset;

    public static string Status => $"teleport burst: {_burst}; speed lines: {_lines}";

    public static void TeleportBurst(PlayerInfo p)
    {
        if (!ModConfig.GameTeleportBurst.Value) { _burst = "off (Effects.GameTeleportBurst)"; return; }
        try
        {
            ParticleSystem? ps = Find(p, BurstHints, out bool onWizard);
            if (ps == null) { _burst = "none found (no 'TeleportBurst' particle system)"; return; }
            // One found elsewhere in the scene is moved to the wizard first.
            if (!onWizard) ps.transform.position = p.RootT.position;
            ps.gameObject.SetActive(true);
            // Stop then Play restarts it, so each dash fires the burst again.
            ps.Stop();
            ps.Play();
            _burst = $"'{ps.gameObject.name}' {(onWizard ? "on the wizard" : "from the scene")}";
        }
        catch (Exception ex) { _burst = "failed: " + ex.Message; }
    }

    public static void SpeedLines(PlayerInfo p, GameObject fxRoot, bool on)
    {
        try
        {
            // Switching off always stops a running copy, even if the setting changed meanwhile.
            if (!on) { if (_linesCopy != null) _linesCopy.Stop(); return; }
            if (!ModConfig.GameSpeedLines.Value) { _lines = "off (Effects.GameSpeedLines)"; return; }
            if (_linesCopy == null || _linesFor != p.Id)
            {
                if (_linesCopy != null) UnityEngine.Object.Destroy(_linesCopy.gameObject);
                _linesCopy = null;
                ParticleSystem? src = Find(p, LineHints, out bool onWizard);
                if (src == null) { _lines = "none found (no 'SpeedLines' particle system)"; return; }
                Transform st = src.transform;
                _linesOffset = onWizard ? st.position - p.RootT.position : Vector3.zero;
                GameObject copy = UnityEngine.Object.Instantiate(src.gameObject, fxRoot.transform);
                copy.name = "SBD_GameSpeedLines";
                copy.transform.rotation = st.rotation;
                copy.transform.localScale = st.lossyScale;
                _linesCopy = copy.GetComponent<ParticleSystem>();
                _linesFor = p.Id;
                _lines = $"copy of '{src.gameObject.name}' {(onWizard ? "on the wizard" : "from the scene")}";
            }
            _linesCopy!.transform.position = p.RootT.position + _linesOffset;
            _linesCopy.gameObject.SetActive(true);
            _linesCopy.Play();
        }
        catch (Exception ex) { _lines = "failed: " + ex.Message; }
    }

    private static ParticleSystem? Find(PlayerInfo p, string[] hints, out bool onWizard)
    {
        onWizard = true;
        ParticleSystem? ps = Match(p.Root.GetComponentsInChildren<ParticleSystem>(true), hints);
        if (ps != null) return ps;
        onWizard = false;
        return Match(UnityFind.All(typeof(ParticleSystem)).Select(c => c.TryCast<ParticleSystem>()), hints);
    }

    private static ParticleSystem? Match(IEnumerable<ParticleSystem?> systems, string[] hints)
    {
        // The mod's own copies (SBD_*) never count as the game's.
        var named = systems.Where(s => s != null && !s.gameObject.name.StartsWith("SBD_", StringComparison.Ordinal))
            .Select(s => (s: s!, n: s!.gameObject.name.ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "")))
            .ToList();
        foreach (string h in hints)
            foreach (var (s, n) in named)
                if (n.Contains(h)) return s;
        return null;
    }
}
