using System;
using SpellBrigadeDash.Game;
using UnityEngine;
using UnityEngine.AI;

namespace SpellBrigadeDash.Motion;

/// <summary>Moves a character and stops at walls, exactly as far as the map allows:
/// obstacles via SphereCast (Raycast fallback), map edge via NavMesh.Raycast (best effort).</summary>
internal static class DashMotor
{
    /// <summary>
    /// This gap is subtracted from every hit distance, so the body stops just short of the surface
    /// instead of touching it.
    /// </summary>
    private const float Skin = 0.05f;
    /// <summary>Obstacle casts start this high up: the feet are often below the ground mesh
    /// level, which would make the cast start inside a wall.</summary>
    private const float CastHeight = 0.5f;
    /// <summary>
    /// These flags are one-way: once a query throws, it is not tried again this session.
    /// </summary>
    private static bool _castBroken;
    /// <summary>0 = SphereCast, 1 = Raycasts, 2 = off.</summary>
    private static int _castMode;
    private static bool _navBroken;

    /// <summary>Moves the character through its CharacterController, or by direct position
    /// writes. Returns the actual distance moved.</summary>
    public static float Move(PlayerInfo p, Vector3 dir, float distance)
    {
        if (distance <= 0f) return 0f;
        ModLog.StepOnce("move", $"motor: first dash move ({p.Mode})");
        var tr = p.RootT;
        var from = tr.position;
        switch (p.Mode)
        {
            // If the controller is missing or disabled, the guard fails and the move falls through
            // to the default 3-D path. This path does no cast or NavMesh check of its own.
            case MoveMode.CharacterController when p.Cc != null && p.Cc.enabled:
                p.Cc.Move(dir * distance);
                break;
            case MoveMode.Rigidbody2D:
            case MoveMode.Transform2D:
            {
                float d = Allowed2D(p, from, dir, distance);
                var to = from + dir * d;
                // Through the Rigidbody2D when there is one: in a 2-D game writing transform.position
                // directly lets the body snap back or show artefacts.
                if (p.Rb2D != null) p.Rb2D.position = new Vector2(to.x, to.y);
                tr.position = to;
                break;
            }
            default:
            {
                float d = Allowed3D(p, from, dir, distance);
                var to = from + dir * d;
                // Through the Rigidbody when there is one, or the physics step drags the
                // body back to where it was.
                if (p.Rb != null) p.Rb.position = to;
                tr.position = to;
                break;
            }
        }
        // Actual distance moved - what the dash travelled
        return Math.Abs(Vector3.Dot(tr.position - from, dir));
    }

    /// <summary>The layers a dash must stop at: <c>Dash.BlockingLayers</c> when any of them
    /// exist in this game, otherwise the collision matrix's layers for the player's layer.</summary>
    public static int BlockingMask(PlayerInfo p)
    {
        // Explicit layers first: the collision matrix says which layers the player's *collider*
        // can touch, which is not reliably the same set the game blocks you with.
        // Names come from the config; any that exist in this game are used, so the default
        // list can grow harmlessly.
        string[] names = ModConfig.SplitList(ModConfig.BlockingLayers.Value, ',');
        // Named layers are only used in 3-D; 2-D always uses Physics2D's collision matrix.
        if (!p.Is2D && names.Length > 0)
        {
            int explicitMask = 0;
            foreach (string name in names)
            {
                // NameToLayer gives -1 for unknown names, and those are skipped.
                try { int l = LayerMask.NameToLayer(name); if (l >= 0) explicitMask |= 1 << l; }
                catch { }
            }
            if (explicitMask != 0) return explicitMask;
            ModLog.WarnOnce("no-blocking-layers", "None of Dash.BlockingLayers (" +
                ModConfig.BlockingLayers.Value + ") exist; falling back to the collision matrix.");
        }
        int layer = p.Root.layer;
        int mask = 0;
        try
        {
            // 2-D has its own query; 3-D asks layer by layer, inverted so both end up
            // "layers this one can touch".
            if (p.Is2D)
            {
                mask = Physics2D.GetLayerCollisionMask(layer);
            }
            else
            {
                for (int other = 0; other < 32; other++)
                    if (!Physics.GetIgnoreLayerCollision(layer, other)) mask |= 1 << other;
                // The player's own layer is dropped so its own colliders never stop the dash.
                mask &= ~(1 << layer);
            }
        }
        catch { mask = ~(1 << layer); }
        // Optional: dash straight through enemies.
        // Clearing their layer's bit from the mask removes the contact; layers are matched by
        // the config's name hints.
        if (ModConfig.PassThroughEnemies.Value)
        {
            var hints = ModConfig.SplitList(ModConfig.EnemyLayerHints.Value.ToLowerInvariant(), ',');
            for (int l = 0; l < 32; l++)
            {
                string ln = (LayerMask.LayerToName(l) ?? "").ToLowerInvariant();
                // Unnamed layers are skipped, so only real layer names are matched against the
                // hints.
                if (ln.Length == 0) continue;
                foreach (string h in hints)
                    if (ln.Contains(h)) { mask &= ~(1 << l); break; }
            }
        }
        return mask;
    }

    // --- 2-D ---

    private static float Allowed2D(PlayerInfo p, Vector3 from, Vector3 dir, float distance)
    {
        if (_castBroken) return distance;
        try
        {
            // A circle instead of a point: a point cast lets you squeeze through gaps a
            // round body can't fit.
            var start = p.Rb2D != null ? p.Rb2D.position : new Vector2(from.x, from.y);
            float r = p.Radius * 0.9f;   // a hair under the body: curved walls would otherwise catch half a body's radius early
            var d = new Vector2(dir.x, dir.y);
            float need = distance + Skin;
            // The mask is computed once and then reused from p.CachedMask.
            var hits = Physics2D.CircleCastAll(start, r, d, need, p.CachedMask ?? (p.CachedMask = BlockingMask(p)).Value);
            float allowed = distance;
            foreach (var h in hits)
            {
                var c = h.collider;
                // A cast reports distance 0 for colliders already overlapping the start, so a wall
                // being touched doesn't freeze the dash.
                if (c == null || c.isTrigger || h.distance <= 0.0001f) continue;
                if (p.GameObjectPtrs.Contains(c.gameObject.Pointer)) continue;   // our own pieces
                allowed = Math.Min(allowed, Math.Max(0f, h.distance - Skin));
            }
            return allowed;
        }
        catch (Exception ex)
        {
            _castBroken = true;
            ModLog.Warn("Physics2D.CircleCastAll unavailable (" + ex.Message + "); dashes will ignore walls.");
            return distance;
        }
    }

    // --- 3-D ---

    private static float Allowed3D(PlayerInfo p, Vector3 from, Vector3 dir, float distance)
    {
        float allowed = distance;
        int mask = p.CachedMask ?? (p.CachedMask = BlockingMask(p)).Value;
        if (mask != 0)   // 0 = "don't know" (mask query failed): walls untouched rather than blanket-cancelling
            allowed = Math.Min(allowed, ObstacleDistance(p, from, dir, distance, mask));
        if (ModConfig.StayOnNavMesh.Value)
            allowed = Math.Min(allowed, NavMeshDistance(from, dir, allowed));
        return Math.Max(0f, allowed);
    }

    public static float ObstacleDistance(PlayerInfo p, Vector3 from, Vector3 dir, float distance, int mask)
    {
        var origin = from + Vector3.up * CastHeight;
        float r = Math.Max(0.1f, p.Radius * 0.9f);   // a hair under the body: curved walls would otherwise catch half a body's radius early
        // Mode 0: SphereCast - cheap, and a sphere is the closest cast shape to a body.
        // When it fails, Raycasts: the middle one plus two at the body's side edges.
        if (_castMode == 0)
        {
            try
            {
                // Triggers are ignored: pickup volumes and shops are walked through.
                return Physics.SphereCast(origin, r, dir, out var hit, distance + Skin, mask,
                    QueryTriggerInteraction.Ignore)
                    ? Math.Max(0f, hit.distance - Skin) : distance;
            }
            catch (Exception ex) { _castMode = 1; ModLog.Warn("Physics.SphereCast unavailable (" + ex.Message + "); using raycasts for walls."); }
        }
        if (_castMode == 1)
        {
            try
            {
                // This is the horizontal perpendicular to the dash. A vertical dir gives zero, and
                // then all three rays coincide.
                var side = Vector3.Cross(Vector3.up, dir).normalized * r;
                float best = distance;
                Vector3[] rayOrigins = { origin, origin + side, origin - side };
                foreach (var rayOrigin in rayOrigins)
                    if (Physics.Raycast(rayOrigin, dir, out var hit, distance + r + Skin, mask,
                                        QueryTriggerInteraction.Ignore))
                        best = Math.Min(best, Math.Max(0f, hit.distance - r - Skin));
                return best;
            }
            catch (Exception ex) { _castMode = 2; ModLog.Warn("Physics.Raycast unavailable (" + ex.Message + "); dashes only stop at the edge of the map."); }
        }
        return distance;   // no working cast method left: the NavMesh check still applies
    }

    public static float NavMeshDistance(Vector3 from, Vector3 dir, float distance)
    {
        if (_navBroken || distance <= 0f) return distance;
        try
        {
            // The ground mesh may be a few units above/below the transform: snap onto it first.
            if (!NavMesh.SamplePosition(from, out var start, 2f, NavMesh.AllAreas)) return distance;
            var target = start.position + dir * distance;
            if (!NavMesh.Raycast(start.position, target, out var hit, NavMesh.AllAreas)) return distance;
            var onPath = hit.position - start.position;
            // Height is dropped so slopes don't shorten the allowed horizontal distance.
            onPath.y = 0f;
            return Math.Max(0f, onPath.magnitude - Skin);
        }
        catch (Exception ex)
        {
            _navBroken = true;
            ModLog.Warn("NavMesh queries unavailable (" + ex.Message + "); dashes don't check the map edge.");
            return distance;
        }
    }

    /// <summary>One-line summary for the discovery report.</summary>
    public static string Describe() =>
        "obstacles: " + (_castMode == 0 ? "SphereCast" : _castMode == 1 ? "Raycast x3" : "none") +
        ", map edge: " + (_navBroken ? "none" : "NavMesh.Raycast");
}
