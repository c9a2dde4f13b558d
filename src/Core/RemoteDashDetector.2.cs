namespace SpellBrigadeDash.Core;

using System.Collections.Generic;
using System.Numerics;

/// <summary>
/// Tells that somebody (another player) just dashed, from nothing but how they have moved lately:
/// their average speed over a short window jumps far above the walking one.
/// </summary>
public sealed class RemoteDashDetector
{
    private readonly struct Sample
    {
        public readonly float Time;
        public readonly Vector3 Position;
        public Sample(float time, Vector3 position) { Time = time; Position = position; }
    }

    private sealed class Track
    {
        public readonly List<Sample> Samples = new List<Sample>();
        public float LastDetect = float.NegativeInfinity;
        public float LastSeen;
        /// <summary>So a whole dash fires once, not on every frame of it.</summary>
        public bool Above;
    }

    private readonly Dictionary<long, Track> _tracks = new Dictionary<long, Track>();

    /// <summary>Units per second the player must average over <see cref="Window"/>.</summary>
    public float SpeedThreshold { get; set; } = 15f;

    /// <summary>A move across the window larger than this is a teleport (respawn, spawn) - just rebase.</summary>
    public float MaxJump { get; set; } = 9f;

    public float Window { get; set; } = 0.1f;

    public float Cooldown { get; set; } = 0.15f;

    /// <summary>True on the frame this player starts moving that fast.</summary>
    public bool Observe(long playerId, Vector3 position, float now)
    {
        if (!_tracks.TryGetValue(playerId, out var track))
        {
            track = new Track();
            _tracks[playerId] = track;
        }

        track.LastSeen = now;
        track.Samples.Add(new Sample(now, position));

        int oldest = 0;
        // The newest two samples are always kept. A sample is dropped only once the next one is
        // already at or before the window start, so the first sample spans at least Window where
        // history allows.
        while (oldest + 1 < track.Samples.Count - 1 && track.Samples[oldest + 1].Time <= now - Window)
        {
            oldest++;
        }
        if (oldest > 0) track.Samples.RemoveRange(0, oldest);

        var first = track.Samples[0];
        float elapsed = now - first.Time;
        // Too little history to judge. This also avoids dividing by a zero elapsed time on a new
        // track.
        if (elapsed < Window * 0.5f) return false;

        float distance = Vector3.Distance(position, first.Position);
        // With the defaults, 9 units in 0.1 s means 90 units/s, far above the 15 needed (1.5 units
        // per 0.1 s).
        if (distance > MaxJump)
        {
            track.Samples.Clear();
            track.Samples.Add(new Sample(now, position));
            track.Above = false;
            return false;
        }

        // Fires only on the rising edge from below to above the threshold.
        bool above = (distance / elapsed) >= SpeedThreshold;
        bool detected = above && !track.Above;
        track.Above = above;
        // Above is updated before the cooldown test, so an edge swallowed by the cooldown is lost
        // until speed drops and rises again.
        if (!detected || now - track.LastDetect < Cooldown) return false;

        track.LastDetect = now;
        return true;
    }

    public void Prune(float now, float maxAge = 5f)
    {
        // Keys are collected first because removing from a dictionary while enumerating it throws.
        var stale = new List<long>();
        foreach (var pair in _tracks)
        {
            if (now - pair.Value.LastSeen > maxAge) stale.Add(pair.Key);
        }
        foreach (var key in stale) _tracks.Remove(key);
    }

    public void Clear() => _tracks.Clear();
}
