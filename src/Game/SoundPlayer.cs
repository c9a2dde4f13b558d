/*
 * Plays the dash sound, through FMOD whenever it reports itself available, and otherwise through a
 * Unity AudioClip. The fallback path searches loaded clips at most every 30 seconds until one is
 * found; it tries an exact configured name first, then short clips that match configured keywords.
 * It creates a single non-spatial AudioSource on the first host it is given. A mixer group whose
 * name suggests sound effects is picked up during the same search. Two static helpers list clip
 * and mixer names for reporting.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.Audio;

namespace SpellBrigadeDash.Game;

/// <summary>
/// The dash whoosh. Plays through FMOD when it is available; otherwise falls back to a
/// loaded AudioClip chosen by name or keyword -- never a random clip, so a UI click or
/// music cue is never used as the "dash sound".
/// </summary>
internal sealed class SoundPlayer
{
    private AudioSource? _source;
    private AudioClip? _clip;
    private AudioMixerGroup? _mixer;
    private float _nextSearch;
    private string _status = "not searched yet";
    /// <summary>
    /// While FMOD is available its own status is shown, and the fallback status is hidden.
    /// </summary>
    public string Status => FmodSound.Available ? "FMOD: " + FmodSound.Status : _status;

    public void Play(GameObject host, Vector3 position, float now)
    {
        // The enabled setting is checked before either path runs, so disabling it silences FMOD as
        // well.
        if (!ModConfig.SoundEnabled.Value) return;
        if (FmodSound.Available)
        {
            FmodSound.Play(position);
            return;
        }

        // fallback: AudioClip path when FMOD is not available
        try
        {
            // Searching happens only while no clip is known; once one is found it is kept and no
            // search runs again.
            if (_clip == null && now >= _nextSearch)
            {
                _nextSearch = now + 30f;
                Search();
            }
            if (_clip == null) return;

            if (_source == null)
            {
                // The source is added to the first host passed in and reused afterwards;
                // spatialBlend 0 makes it 2D, so position plays no part in the fallback. The mixer
                // is applied only if it was already found at this point.
                _source = host.AddComponent<AudioSource>();
                _source.playOnAwake = false;
                _source.spatialBlend = 0f;
                if (_mixer != null) _source.outputAudioMixerGroup = _mixer;
            }

            _source.PlayOneShot(_clip, ModConfig.SoundVolume.Value);
        }
        catch (Exception e)
        {
            ModLog.ErrorThrottled("sound", e, now, 60f);
        }
    }

    /// <summary>Every loadable AudioClip, for the sound picker and the discovery report.</summary>
    public static List<string> AllClipNames()
    {
        try
        {
            // Distinct works on the formatted text, so clips that share a name but differ in
            // length are each listed.
            return Resources.FindObjectsOfTypeAll<AudioClip>()
                .Where(c => c != null)
                .Select(c => $"{c.name} ({c.length:0.00}s)")
                .Distinct()
                .OrderBy(n => n)
                .ToList();
        }
        catch (Exception e) { return new List<string> { "(failed: " + e.Message + ")" }; }
    }

    public static List<string> AllMixerGroups()
    {
        try
        {
            return Resources.FindObjectsOfTypeAll<AudioMixerGroup>()
                .Where(g => g != null)
                .Select(g => g.name)
                .Distinct()
                .ToList();
        }
        catch (Exception e) { return new List<string> { "(failed: " + e.Message + ")" }; }
    }

    private void Search()
    {
        ModLog.Step("sound: searching AudioClips");
        var all = Resources.FindObjectsOfTypeAll<AudioClip>()
            .Where(c => c != null)
            .ToList();
        // With no clips at all, the method returns before the mixer lookup, so _mixer stays as it
        // was.
        if (all.Count == 0) { _status = "no AudioClips loaded (the game may use FMOD/Wwise; see discovery report)"; return; }

        // 1. an explicitly chosen clip
        var exact = ModConfig.SoundClipName.Value.Trim();
        // An empty configured name skips straight to the keyword search.
        if (exact.Length > 0)
        {
            _clip = all.FirstOrDefault(c => string.Equals(c.name, exact, StringComparison.OrdinalIgnoreCase));
            if (_clip == null) ModLog.WarnOnce("clip-exact",
                $"Sound.ClipName '{exact}' not found among {all.Count} loaded clips.");
        }

        // 2. by keyword -- but only short clips, swishes/dashes/slides, never background music
        if (_clip == null)
        {
            // Hints are tried in configured order, and within a hint the shortest clip between
            // 0.05 and 1.5 seconds wins. Example: with hints "dash,swoosh" and clips dash_long (2
            // s), dash_01 (0.4 s) and swoosh (0.3 s), dash_01 is chosen and swoosh is never
            // reached.
            foreach (var hint in ModConfig.SplitList(ModConfig.SoundClipHints.Value.ToLowerInvariant(), ','))
            {
                _clip = all
                    .Where(c => c.name.ToLowerInvariant().Contains(hint) && c.length > 0.05f && c.length < 1.5f)
                    .OrderBy(c => c.length)
                    .FirstOrDefault();
                if (_clip != null) break;
            }
        }

        // no random-clip fallback: an arbitrary loaded clip may well be a long music loop.

        try
        {
            // The first group, in find order, whose lower-cased name contains "sfx", "effect" or
            // "sound" is used; a failure leaves no mixer.
            _mixer = Resources.FindObjectsOfTypeAll<AudioMixerGroup>()
                .FirstOrDefault(g => g != null && (g.name.ToLowerInvariant().Contains("sfx") ||
                                                   g.name.ToLowerInvariant().Contains("effect") ||
                                                   g.name.ToLowerInvariant().Contains("sound")));
        }
        catch { _mixer = null; }

        _status = _clip == null
            ? $"no matching clip among {all.Count} loaded clips"
            : $"using '{_clip.name}' ({_clip.length:0.00}s) via mixer '{_mixer?.name ?? "none"}'";
        ModLog.Info("Dash sound: " + _status);
    }
}
