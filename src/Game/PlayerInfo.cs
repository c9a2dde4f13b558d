using System;
using System.Collections.Generic;
using SpellBrigadeDash.Config;
using UnityEngine;

namespace SpellBrigadeDash.Game;

internal sealed class PlayerInfo
{
    public UnityEngine.GameObject Anchor = null!;
    public UnityEngine.GameObject Root = null!;
    public nint RootPtr;
    public MoveMode Mode;

    public UnityEngine.Rigidbody2D? Rb2D;
    public UnityEngine.Rigidbody? Rb;
    public UnityEngine.CharacterController? Cc;

    public UnityEngine.Renderer? MainRenderer;
    public int? CachedMask;
    public string ComponentName = "";
    public List<ComponentView> Views = new();

    public float Radius = 0.3f;
    public readonly HashSet<nint> GameObjectPtrs = new();

    public bool IsLocal;
    public string LocalReason = "";

    public bool HasLastPos;
    public UnityEngine.Vector3 LastPos;
    public UnityEngine.Vector3 LastMoveDir;
    public float MaxWalkSpeed;

    /// <summary>
    /// The root's native pointer doubles as the player id.
    /// </summary>
    public long Id => RootPtr.ToInt64();
    public bool Is2D => Mode is MoveMode.Rigidbody2D or MoveMode.Transform2D;
    public UnityEngine.Transform RootT => Root.transform;

    public bool IsDestroyed
    {
        get
        {
            // Unity's == reports destroyed objects as null. Any exception while checking also
            // counts as destroyed.
            try { return Root == null || Anchor == null; }
            catch { return true; }
        }
    }

    // In 2D the feet are the bottom of the drawn sprite, at the centre of its bounds, at the
    // body's depth. Otherwise they are the root's position.
    public UnityEngine.Vector3 Feet
    {
        get
        {
            if (Is2D && MainRenderer != null)
            {
                var b = MainRenderer.bounds;
                return new Vector3(b.center.x, b.min.y, RootT.position.z);
            }
            return RootT.position;
        }
    }

    public float VisualSize
    {
        get
        {
            // Without a renderer the size is 1.
            if (MainRenderer == null) return 1f;
            var s = MainRenderer.bounds.size;
            // Bounds 1 x 2 x 0 give max(2, 0.6) = 2. Bounds 3 x 1 x 0 give max(1, 1.8) = 1.8.
            // Results are clamped to between 0.2 and 10.
            return Mathf.Clamp(Math.Max(s.y, Math.Max(s.x, s.z) * 0.6f), 0.2f, 10f);
        }
    }
}
