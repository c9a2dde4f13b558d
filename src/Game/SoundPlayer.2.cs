using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace SpellBrigadeDash.Game;

internal sealed class SoundPlayer
{
    private AudioSource? _source;
    private AudioClip? _clip;
    private AudioMixerGroup? _mixer;
    private float _nextSearch;
    private string _status = "not searched yet";

    /// <summary>
    /// FMOD status takes precedence whenever FMOD is available.
    /// </summary>
    public string Status => FmodSound.Available ? "FMOD: " + FmodSound.Status : _status;

    public void Play(GameObject host, Vector3 position, float now)
    {
        if (!ModConfig.SoundEnabled.Value)
            return;
        // With FMOD, the clip search and AudioSource are never touched.
        if (FmodSound.Available)
        {
            FmodSound.Play(position);
            return;
        }
        try
        {
            if (_clip == null && now >= _nextSearch)
            {
                // Search runs at most once per 30 seconds while no clip is found. A call at now=12
                // that fails blocks the next search until 42. Once a clip is found, searching
                // stops for good.
                _nextSearch = now + 30f;
                Search();
            }
            if (_clip == null)
                return;
            if (_source == null)
            {
                // Created on the first host passed. Later calls reuse this source whatever host
                // they pass.
                _source = host.AddComponent<AudioSource>();
                _source.playOnAwake = false;
                _source.spatialBlend = 0f; // 2D
                // The mixer is applied only at creation, and Search has already run by then.
                if (_mixer != null)
                    _source.outputAudioMixerGroup = _mixer;
            }
            _source.PlayOneShot(_clip, ModConfig.SoundVolume.Value);
        }
        catch (Exception e)
        {
            // Errors are logged at most once per 60 seconds under the "sound" key.
            ModLog.ErrorThrottled("sound", e, now, 60f);
        }
    }

    public static List<string> AllClipNames()
    {
        try
        {
            return Resources.FindObjectsOfTypeAll<AudioClip>()
                .Where(c => c != null)
                .Select(c => $"{c.name} ({c.length:0.00}s)")
                .Distinct()
                .OrderBy(n => n)
                .ToList();
        }
        catch (Exception e) { return [ "(failed: " + e.Message + ")" ]; }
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
        catch (Exception e) { return [ "(failed: " + e.Message + ")" ]; }
    }

    private void Search()
    {
        ModLog.Step("sound: searching AudioClips");
        var clips = Resources.FindObjectsOfTypeAll<AudioClip>().Where(c => c != null).ToList();
        if (clips.Count == 0)
        {
            _status = "no AudioClips loaded (the game may use FMOD/Wwise; see discovery report)";
            return;
        }
        // An exact name match, compared case-insensitively, takes priority over the hints.
        var exact = ModConfig.SoundClipName.Value.Trim();
        if (exact.Length > 0)
        {
            _clip = clips.FirstOrDefault(c => string.Equals(c.name, exact, StringComparison.OrdinalIgnoreCase));
            if (_clip == null)
                ModLog.WarnOnce("clip-exact", $"Sound.ClipName '{exact}' not found among {clips.Count} loaded clips.");
        }
        if (_clip == null)
        {
            // Hints are tried in configured order. For each hint, the shortest clip between 0.05
            // and 1.5 seconds wins.
            foreach (var hint in ModConfig.SplitList(ModConfig.SoundClipHints.Value.ToLowerInvariant()))
            {
                _clip = clips
                    .Where(c => c.name.ToLowerInvariant().Contains(hint))
                    .Where(c => c.length > 0.05f && c.length < 1.5f)
                    .OrderBy(c => c.length)
                    .FirstOrDefault();
                if (_clip != null)
                    break;
            }
        }
        try
        {
            // A failure here leaves no mixer, and the clip still plays on the default output.
            _mixer = Resources.FindObjectsOfTypeAll<AudioMixerGroup>()
                .FirstOrDefault(g => g != null && (g.name.ToLowerInvariant().Contains("sfx") || g.name.ToLowerInvariant().Contains("effect") || g.name.ToLowerInvariant().Contains("sound")));
        }
        catch { _mixer = null; }
        _status = _clip != null
            ? $"using '{_clip.name}' ({_clip.length:0.00}s) via mixer '{_mixer?.name ?? "none"}'"
            : $"no matching clip among {clips.Count} loaded clips";
        ModLog.Info("Dash sound: " + _status);
    }
}
