using System.Reflection;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Optional fire trail built on the game's own fire: it clones the wizard's
/// <c>FireVisualizer</c> and drives it with <c>PlayEffect(theme)</c>
/// (<see cref="ModConfig.GameFireTheme"/>) and <c>StopEffect()</c>, keeping up to
/// <see cref="MaxFlames"/> clones for reuse. Any failure disables it, and the
/// mod's own flames are used instead.
/// </summary>
internal sealed class GameFireTrail
{
    private const int MaxFlames = 24;
    /// <summary>
    /// Gives the effect time to die out before a pooled clone is moved and relit.
    /// </summary>
    private const float ReuseDelay = 1.25f; // burn fully stopped before pool reuse

    private sealed class Template
    {
        public Template(GameObject source, Type visualizerType, MethodInfo play,
            MethodInfo stop, object theme, Vector3 offset, Quaternion rotation, Vector3 scale)
        { Source = source; VisualizerType = visualizerType; Play = play; Stop = stop; Theme = theme; Offset = offset; Rotation = rotation; Scale = scale; }
        public GameObject Source { get; }
        public Type VisualizerType { get; }
        public MethodInfo Play { get; }
        public MethodInfo Stop { get; }
        public object Theme { get; }
        /// <summary>World-space offset from the wizard's root to the FireVisualizer.</summary>
        public Vector3 Offset { get; }
        public Quaternion Rotation { get; }
        public Vector3 Scale { get; }
    }

    private sealed class Flame
    {
        public Flame(GameObject go, object visualizer, GameObject effect, MethodInfo stop)
        { Go = go; Visualizer = visualizer; Effect = effect; Stop = stop; }
        public GameObject Go { get; }
        public object Visualizer { get; }
        /// <summary>The clone's first <c>VisualEffect</c> object, switched on when a
        /// play leaves it off.</summary>
        public GameObject Effect { get; }
        public MethodInfo Stop { get; }
        public bool Burning;
        public float StopAt;
        public float FreeAt;
    }

    private Template _template;
    /// <summary>
    /// Holds the player Id the template was built for; it is 0 after Clear.
    /// </summary>
    private long _templateFor;
    private bool _broken;
    private bool _activationWarned;
    private readonly List<Flame> _flames = new();
    private readonly System.Random _rng = new();

    /// <summary>Human-readable line for the discovery report.</summary>
    public string Status { get; private set; } = "not used yet";

    public bool Usable => !_broken && ModConfig.GameFireTrail.Value;

    /// <summary>Spawns (or reuses) a game-fire flame at a trail drop point,
    /// burning for <paramref name="life"/> seconds. Returns false when the game
    /// can't do it (the caller falls back to its own fire), true when handled.</summary>
    public bool TrySpawn(PlayerInfo p, Vector3 ground, Transform parent, float life, float now,
        float sizeScale = 1f)
    {
        if (!Usable) return false;
        try
        {
            var t = GetTemplate(p);
            if (t == null) return false;
            // A stopped, cooled flame is reused first; a new clone is made only while fewer than
            // 24 exist.
            var f = FreeFlame(now) ?? (_flames.Count < MaxFlames ? Create(t, parent) : null);
            // While every flame is still burning, returns true even though nothing was lit, so the
            // caller does not draw its own flame instead; a clone that couldn't be read returns false.
            if (f == null) return !_broken; // short burst, everything still burning
            var tf = f.Go.transform;
            tf.position = ground + t.Offset;
            // A random yaw is added on top of the template's rotation.
            tf.rotation = t.Rotation * Quaternion.Euler(0f, (float)_rng.NextDouble() * 360f, 0f);
            // Config scale is floored at 0.05, sizeScale is clamped to 0.5–4, and jitter is
            // 0.9–1.1. Example: 1 × 2 × 1.0 gives 2× the template scale.
            float scale = Math.Max(0.05f, ModConfig.GameFireScale.Value)
                          * Mathf.Clamp(sizeScale, 0.5f, 4f) * (0.9f + 0.2f * (float)_rng.NextDouble());
            tf.localScale = t.Scale * scale;
            ModLog.StepOnce("game-fire-play", "fx: first game fire (FireVisualizer.PlayEffect)");
            t.Play.Invoke(f.Visualizer, new object[] { t.Theme });
            // PlayEffect may leave the effect object switched off; switch it on.
            EnsureEffectActive(f);
            f.Burning = true;
            // Burn time is at least 0.1 s.
            f.StopAt = now + Math.Max(0.1f, life);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure disables the trail for good; neither Clear nor anything else resets
            // _broken.
            Disable("lighting a fire failed: " + (ex.InnerException ?? ex).Message);
            return false;
        }
    }

    /// <summary>Switches <paramref name="f"/>'s effect object on when it is off
    /// (logged once).</summary>
    private void EnsureEffectActive(Flame f)
    {
        if (f.Effect == null || f.Effect.activeSelf) return;
        f.Effect.SetActive(true);
        if (_activationWarned) return;
        _activationWarned = true;
        ModLog.Info("Game fire trail: PlayEffect left Effect_Fire switched off; the mod switches it on itself.");
    }

    /// <summary>Per-frame bookkeeping: flames whose burn time is up get their stop
    /// call (the game's own <c>StopEffect()</c>) and go back to
    /// the pool after <see cref="ReuseDelay"/> seconds.</summary>
    public void Update(float now)
    {
        if (_flames.Count == 0) return;
        // Iterates backwards because entries are removed during the loop.
        for (int i = _flames.Count - 1; i >= 0; i--)
        {
            var f = _flames[i];
            // Unity's null check drops clones that were destroyed elsewhere.
            if (f.Go == null) { _flames.RemoveAt(i); continue; }
            if (!f.Burning || now < f.StopAt) continue;
            f.Burning = false;
            f.FreeAt = now + ReuseDelay;
            try { f.Stop.Invoke(f.Visualizer, null); }
            catch (Exception ex)
            {
                UnityEngine.Object.Destroy(f.Go);
                _flames.RemoveAt(i);
                ModLog.WarnOnce("game-fire-stop", "Game fire trail: StopEffect failed (" + (ex.InnerException ?? ex).Message + "); that fire was removed.");
            }
        }
    }

    /// <summary>Destroys every clone and forgets the template (e.g. on a world change).</summary>
    public void Clear()
    {
        foreach (var f in _flames)
            try { if (f.Go != null) GameObject.Destroy(f.Go); } catch { }
        _flames.Clear();
        _template = null;
        _templateFor = 0;
    }

    private Flame FreeFlame(float now)
    {
        foreach (var f in _flames)
            if (!f.Burning && now >= f.FreeAt && f.Go != null) return f;
        return null;
    }

    private Flame Create(Template t, Transform parent)
    {
        ModLog.StepOnce("game-fire-clone", "fx: cloning the wizard's FireVisualizer");
        // The clone is a copy of the source object with its children, placed under the given
        // parent.
        var go = UnityEngine.Object.Instantiate(t.Source, parent);
        go.name = "SBD_GameFire";
        object viz = null;
        foreach (var mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb == null || Il2CppNames.ShortName(mb) != "FireVisualizer") continue;
            // Wrapping as the interop type lets the reflected PlayEffect and StopEffect be invoked
            // on it.
            viz = Il2CppNames.Wrap(mb, t.VisualizerType);
            break;
        }
        GameObject effect = null;
        foreach (var c in go.GetComponentsInChildren<Component>(true))
        {
            // Matched by short type name, so the mod needs no compile-time reference to
            // VisualEffect.
            if (c == null || Il2CppNames.ShortName(c) != "VisualEffect") continue;
            effect = c.gameObject;
            break;
        }
        // If the clone can't be read, the whole trail is disabled, not just this flame.
        if (viz == null) { UnityEngine.Object.Destroy(go); Disable("the cloned FireVisualizer couldn't be read"); return null; }
        var f = new Flame(go, viz, effect, t.Stop);
        _flames.Add(f);
        return f;
    }

    private Template GetTemplate(PlayerInfo p)
    {
        // The template is cached per player Id; a destroyed source forces a rebuild.
        if (_template != null && _templateFor == p.Id && _template.Source != null) return _template;
        _template = null; _templateFor = p.Id;
        foreach (var mb in p.Root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (mb == null || Il2CppNames.ShortName(mb) != "FireVisualizer") continue;
            var type = Il2CppNames.FindInteropType(Il2CppNames.FullName(mb));
            var play = type?.GetMethod("PlayEffect", BindingFlags.Instance | BindingFlags.Public);
            var stop = type?.GetMethod("StopEffect", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            var pars = play?.GetParameters();
            // Only the first FireVisualizer found is considered. If it lacks the expected methods,
            // the trail is disabled without trying others.
            if (type == null || play == null || stop == null || pars == null || pars.Length != 1 || !pars[0].ParameterType.IsEnum)
            { Disable("FireVisualizer.PlayEffect(FireTheme) / StopEffect() not found"); return null; }
            object theme;
            var want = ModConfig.GameFireTheme.Value.Trim();
            try { theme = Enum.Parse(pars[0].ParameterType, want, ignoreCase: true); }
            catch
            {
                // An unknown theme falls back to the first value Enum.GetValues returns.
                theme = Enum.GetValues(pars[0].ParameterType).GetValue(0);
                ModLog.Warn($"Game fire trail: unknown Effects.GameFireTheme '{want}', using '{theme}'. Options: {string.Join(", ", Enum.GetNames(pars[0].ParameterType))}.");
            }
            var tf = mb.transform;
            // The offset and rotation are captured in world space once, and lossyScale becomes the
            // base for every clone's localScale.
            _template = new Template(mb.gameObject, type, play, stop, theme, tf.position - p.RootT.position, tf.rotation, tf.lossyScale);
            Status = $"the game's own fire (FireVisualizer '{mb.gameObject.name}', theme {theme}, scale {ModConfig.GameFireScale.Value:0.##})";
            ModLog.Info("Blazing Dash trail: " + Status);
            return _template;
        }
        Disable("the wizard has no FireVisualizer");
        return null;
    }

    private void Disable(string why)
    {
        _broken = true;
        Status = "not used: " + why + "; the mod's own flames are used instead";
        ModLog.Warn("Blazing Dash trail: " + Status);
    }
}
