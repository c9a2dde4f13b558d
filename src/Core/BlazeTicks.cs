/*
 * Keeps the live fire patches of a Blazing Dash trail as circles on the ground plane (x, z) with
 * the time each fades, and limits hits to one per tick for each enemy id. A patch is live while
 * now is before its end; a circle touches a patch when the centres are no farther apart than the
 * two radii together.
 */
using System;
using System.Collections.Generic;

namespace SpellBrigadeDash.Core;

// Fire patches plus a per-enemy tick limit. Pure floats - no Unity - so it runs under the
// repo-local dotnet runtime.
public sealed class BlazeTicks
{
    private readonly float _tickSeconds;
    private readonly List<(float X, float Z, float R, float Until)> _flames = new();
    // When each enemy id was last allowed a hit.
    private readonly Dictionary<long, float> _lastHit = new();

    public BlazeTicks(float tickSeconds)
    {
        _tickSeconds = Math.Max(0f, tickSeconds);
    }

    public int FlameCount => _flames.Count;

    public void AddFlame(float x, float z, float radius, float until)
    {
        _flames.Add((x, z, Math.Max(0f, radius), until));
    }

    // Drops faded patches, and hit records a tick old or more.
    public void Prune(float now)
    {
        _flames.RemoveAll(f => f.Until <= now);
        // Dictionary allows Remove while it is enumerated (.NET Core 3.0 on).
        foreach (var kv in _lastHit)
        {
            if (now - kv.Value >= _tickSeconds)
            {
                _lastHit.Remove(kv.Key);
            }
        }
    }

    public void Clear()
    {
        _flames.Clear();
        _lastHit.Clear();
    }

    // Whether a circle of radius r at (x, z) touches a patch that is still burning.
    public bool InFlame(float x, float z, float r, float now)
    {
        foreach (var f in _flames)
        {
            if (f.Until <= now)
            {
                continue;
            }
            float dx = x - f.X, dz = z - f.Z, reach = r + f.R;
            if (dx * dx + dz * dz <= reach * reach)
            {
                return true;
            }
        }
        return false;
    }

    // True when this enemy may be hit now: its first hit, or a full tick after its last one.
    public bool TryHit(long id, float now)
    {
        if (_lastHit.TryGetValue(id, out float last) && now - last < _tickSeconds)
        {
            return false;
        }
        _lastHit[id] = now;
        return true;
    }
}
