using System.Globalization;
using UnityEngine;

namespace SpellBrigadeDash.Fx;

/// <summary>
/// Shared drawing assets: colours from config text, white sprites drawn pixel by pixel (tinted by
/// their renderer), and materials/shaders found by name. Each is made once, on first use, and kept
/// across scene loads.
/// </summary>
internal static class FxAssets
{
    private static Sprite? _softCircle, _sparkle, _streak, _flame, _pill;
    private static Material? _glow;
    private static Shader? _silhouette, _ghost;
    private static bool _glowTried, _silhouetteTried, _ghostTried;

    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA" (the '#' optional); anything else gives the fallback.
    /// "#FF000080" is red at alpha 128/255.
    /// </summary>
    public static Color ParseColor(string text, Color fallback)
    {
        string s = (text ?? "").Trim().TrimStart('#');
        if ((s.Length != 6 && s.Length != 8) ||
            !uint.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            return fallback;
        if (s.Length == 6) v = (v << 8) | 0xFF;
        return new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
    }

    public static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

    /// <summary>Round blob, 1 unit across, soft to the edge.</summary>
    public static Sprite SoftCircle => _softCircle != null ? _softCircle : _softCircle = Make("SBD_SoftCircle", 64, 64, 0.5f, 0.5f, (u, v) =>
    {
        float a = Mathf.Clamp01(1f - MathF.Sqrt(u * u + v * v));
        return a * a * (3f - 2f * a);
    });

    /// <summary>Four-pointed star with a bright core, 1 unit across.</summary>
    public static Sprite Sparkle => _sparkle != null ? _sparkle : _sparkle = Make("SBD_Sparkle", 64, 64, 0.5f, 0.5f, (u, v) =>
    {
        float core = Mathf.Clamp01(1f - MathF.Sqrt(u * u + v * v) * 2.5f);
        float arms = MathF.Pow(1f - MathF.Abs(u), 3f) * Mathf.Clamp01(1f - MathF.Abs(v) * 8f)
                   + MathF.Pow(1f - MathF.Abs(v), 3f) * Mathf.Clamp01(1f - MathF.Abs(u) * 8f);
        return Mathf.Clamp01(core * core + arms);
    });

    /// <summary>Line 1 unit long and 0.125 thick (FxManager scales it by that), bright at its head (+x).</summary>
    public static Sprite Streak => _streak != null ? _streak : _streak = Make("SBD_Streak", 64, 8, 0.5f, 0.5f, (u, v) =>
    {
        float along = (u + 1f) * 0.5f;
        return along * along * Mathf.Clamp01((1f - along) * 10f) * (1f - v * v);
    });

    /// <summary>Teardrop flame, 1 unit wide and tall, pivot at its base.</summary>
    public static Sprite Flame => _flame != null ? _flame : _flame = Make("SBD_Flame", 64, 64, 0.5f, 0f, (u, v) =>
    {
        float y = (v + 1f) * 0.5f;
        // Widest a quarter of the way up, narrowing to a point at the top.
        float half = 0.95f * MathF.Sqrt(Mathf.Clamp01(y * 4f)) * MathF.Pow(1f - y, 0.8f);
        if (half <= 0f) return 0f;
        float a = Mathf.Clamp01(1f - MathF.Abs(u) / half);
        return a * a * (3f - 2f * a) * Mathf.Clamp01((1f - y) * 3f);
    });

    /// <summary>
    /// Rounded end pieces for the charge bar's images: a 9-sliced disc whose 16-pixel borders Unity
    /// shrinks to half the image height, so any size draws as a pill.
    /// </summary>
    public static Sprite Pill => _pill != null ? _pill : _pill = Make("SBD_Pill", 34, 34, 0.5f, 0.5f, (u, v) =>
    {
        // Distance in pixels outside the 2-pixel centre strip, against a 16-pixel radius.
        float dx = Math.Max(MathF.Abs(u) * 17f - 1f, 0f), dy = Math.Max(MathF.Abs(v) * 17f - 1f, 0f);
        return Mathf.Clamp01(16.5f - MathF.Sqrt(dx * dx + dy * dy));
    }, 16f);

    /// <summary>Additive material for glowing sprites; null when the engine has no additive shader.</summary>
    public static Material? Glow
    {
        get
        {
            if (_glow == null && !_glowTried)
            {
                _glowTried = true;
                Shader? sh = FindShader("Legacy Shaders/Particles/Additive", "Particles/Additive", "Mobile/Particles/Additive");
                if (sh != null) _glow = new Material(sh) { name = "SBD_Glow", hideFlags = HideFlags.HideAndDontSave };
            }
            return _glow;
        }
    }

    /// <summary>Draws a sprite's shape in the renderer's colour only (a flat silhouette).</summary>
    public static Shader? SilhouetteShader2D
    {
        get
        {
            if (!_silhouetteTried) { _silhouetteTried = true; _silhouette = FindShader("GUI/Text Shader"); }
            return _silhouette;
        }
    }

    /// <summary>See-through colour for mesh afterimages (its material's colour, alpha included).</summary>
    public static Shader? GhostShader3D
    {
        get
        {
            if (!_ghostTried) { _ghostTried = true; _ghost = FindShader("Sprites/Default", "Legacy Shaders/Transparent/Diffuse", "Unlit/Color"); }
            return _ghost;
        }
    }

    private static Shader? FindShader(params string[] names)
    {
        foreach (string n in names)
        {
            Shader sh = Shader.Find(n);
            if (sh != null) return sh;
        }
        ModLog.Debug($"No shader found among: {string.Join(", ", names)}");
        return null;
    }

    /// <summary>
    /// A white w x h texture whose alpha is shape(u, v), u and v running -1..1 across the pixel
    /// centres; w pixels make one world unit.
    /// </summary>
    private static Sprite Make(string name, int w, int h, float pivotX, float pivotY, Func<float, float, float> shape, float border = 0f)
    {
        var tex = new Texture2D(w, h) { name = name, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, shape((x + 0.5f) / w * 2f - 1f, (y + 0.5f) / h * 2f - 1f)));
        tex.Apply();
        Sprite s = Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(pivotX, pivotY), w, 0,
            SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        s.name = name;
        s.hideFlags = HideFlags.HideAndDontSave;
        return s;
    }
}
