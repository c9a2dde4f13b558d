/*
 * Keeps a short history of positions for each player and flags the moment that player's average
 * speed over the trailing window crosses the threshold upward. Observe is called with each new
 * position and a non-decreasing time. Prune forgets players not seen recently, and Clear forgets
 * everyone. Detection fires on a rising edge and is limited for each player by Cooldown.
 */
using System.Collections.Generic;
using System.Numerics;

namespace SpellBrigadeDash.Core;

// Detects a remote (non-owner) peer starting a dash from its body motion alone.
//
// Rate test: travel over a trailing window; a dash fires when the speed over the
// window rises above the threshold. A jump larger than MaxJump within the window is
// treated as a respawn/reset, not travel.
public sealed class RemoteDashDetector
{
    public float SpeedThreshold { get; set; } = 15f; // u/s over the window
    public float MaxJump { get; set; } = 9f;        // teleports per window
    public float Window { get; set; } = 0.1f;       // measurement seconds
    public float Cooldown { get; set; } = 0.15f;

    /// <summary>
    /// One track per player id, created on the first Observe for that id.
    /// </summary>
    private readonly Dictionary<long, Track> _tracks = new();

    // Records a confirmed position and reports whether it starts a dash.
    public bool Observe(long playerId, Vector3 position, float now)
    {
        if (!_tracks.TryGetValue(playerId, out Track? track))
        {
            track = new Track();
            _tracks[playerId] = track;
        }
        track.LastSeen = now;
        track.Samples.Add(new Sample(now, position));
        int drop = 0; // keep the oldest sample still inside the window
        // Drops a sample only while the next one is still at least Window old, so samples[0]
        // becomes the newest sample at or before now - Window; the loop bound always keeps at
        // least two samples once two exist.
        while (drop + 1 < track.Samples.Count - 1 && track.Samples[drop + 1].Time <= now - Window)
        {
            drop++;
        }
        if (drop > 0)
        {
            track.Samples.RemoveRange(0, drop);
        }
        Sample start = track.Samples[0];
        float dt = now - start.Time;
        // The first observation has dt 0 and stops here; with Window 0.1, at least 0.05 s of
        // history is needed.
        if (dt < Window * 0.5f)
        {
            return false; // not enough accrued window yet
        }
        // Straight-line displacement from the window start, not path length.
        float distance = Vector3.Distance(position, start.Position);
        if (distance > MaxJump)
        {
            // The history restarts at the new position, so the jump can't be measured as speed on
            // later calls.
            track.Samples.Clear(); // respawn/reset: not travel
            track.Samples.Add(new Sample(now, position));
            track.Above = false;
            return false;
        }
        // E.g. 2 units over 0.1 s is 20 u/s, which passes the 15 threshold.
        bool above = distance / dt >= SpeedThreshold;
        // Only a false-to-true change counts, so a sustained fast run fires once until the speed
        // falls below the threshold again; Above is updated even when Cooldown then blocks the
        // edge.
        bool rising = above && !track.Above;
        track.Above = above;
        if (!rising || now - track.LastDetect < Cooldown)
        {
            return false;
        }
        track.LastDetect = now;
        return true;
    }

    public void Prune(float now, float maxAge = 5f)
    {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        var stale = new List<long>();
        foreach (KeyValuePair<long, Track> pair in _tracks)
        {
            if (now - pair.Value.LastSeen > maxAge)
            {
                stale.Add(pair.Key);
            }
        }
        foreach (long id in stale)
        {
            _tracks.Remove(id);
        }
    }

    public void Clear()
    {
        _tracks.Clear();
    }

    private struct Sample
    {
        public float Time;
        public Vector3 Position;

        public Sample(float time, Vector3 position)
        {
            Time = time;
            Position = position;
        }
    }

    private sealed class Track
    {
        public readonly List<Sample> Samples = new();
        public float LastSeen;
        /// <summary>
        /// Negative infinity means the first rising edge is never blocked by Cooldown.
        /// </summary>
        public float LastDetect = float.NegativeInfinity;
        public bool Above;
    }
}
