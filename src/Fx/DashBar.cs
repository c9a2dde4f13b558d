using SpellBrigadeDash.Core;
using SpellBrigadeDash.Game;
using UnityEngine;
using UnityEngine.UI;

namespace SpellBrigadeDash.Fx;

/// <summary>
/// The charge bar under the wizard's feet: a screen-space canvas holding a frame image with one
/// image per charge slot. Sizes are [Bar] pixels at 1080p times Bar.Scale, scaled to the screen
/// height; the bar is placed at the feet's screen point every frame.
/// </summary>
internal sealed class DashBar
{
    private const float FlashSeconds = 0.3f;
    private const float ShakeSeconds = 0.35f;
    private const float FadeSeconds = 0.25f;

    private GameObject? _root;
    private Canvas? _canvas;
    private CanvasGroup? _group;
    private Image? _back;
    private readonly List<Image> _segments = new();
    /// <summary>Game time each slot last came back, for its flash.</summary>
    private readonly Dictionary<int, float> _flashAt = new();
    private float _emptyAt = -100f;
    /// <summary>Game time the bar became full; -1 while it is not.</summary>
    private float _fullSince = -1f;
    private float _alpha;
    private string? _spriteKey;
    private Sprite? _sprite;
    private float _spriteRetryAt;

    /// <summary>A dash shows the bar at once, without the fade-in.</summary>
    public void OnDash(float now)
    {
        _fullSince = -1f;
        _alpha = 1f;
    }

    public void OnEmptyPress(float now)
    {
        _emptyAt = now;
        _alpha = 1f;
    }

    /// <summary>The n slots just below charges.Full came back this frame.</summary>
    public void OnRefilled(DashCharges charges, int n, float now)
    {
        for (int i = Math.Max(0, charges.Full - n); i < charges.Full; i++) _flashAt[i] = now;
    }

    public void Update(PlayerInfo? local, DashCharges charges, bool show, float now, float unscaledDt)
    {
        // Hidden with no wizard, while paused or dead, while the dash is locked (no slots) and
        // when the feet are behind the camera.
        Camera? cam = show && local != null && charges.Max > 0 ? Camera.main : null;
        Vector3 screen = cam != null ? cam.WorldToScreenPoint(local!.Feet) : Vector3.zero;
        if (cam == null || screen.z < 0f)
        {
            if (_root != null) _root.SetActive(false);
            return;
        }
        Build(charges.Max);

        // AutoHide: fades out HideDelaySeconds after the bar is full again, back in when it is not.
        if (!charges.IsFull) _fullSince = -1f;
        else if (_fullSince < 0f) _fullSince = now;
        bool hide = ModConfig.BarAutoHide.Value && _fullSince >= 0f && now - _fullSince >= ModConfig.BarHideDelay.Value;
        _alpha = Mathf.Clamp01(_alpha + (hide ? -unscaledDt : unscaledDt) / FadeSeconds);
        _root!.SetActive(_alpha > 0f);
        if (_alpha <= 0f) return;
        _group!.alpha = _alpha;
        _canvas!.sortingOrder = ModConfig.BarSortingOrder.Value;

        Color fill = FxAssets.ParseColor(ModConfig.BarFillColor.Value, new Color(0.71f, 0.48f, 1f, 1f));
        Color charging = FxAssets.ParseColor(ModConfig.BarChargingColor.Value, new Color(0.42f, 0.27f, 0.72f, 1f));
        Color back = FxAssets.ParseColor(ModConfig.BarBackColor.Value, new Color(0.08f, 0.05f, 0.15f, 0.82f));
        Color flash = FxAssets.ParseColor(ModConfig.BarFlashColor.Value, Color.white);
        Color empty = FxAssets.ParseColor(ModConfig.BarEmptyColor.Value, new Color(1f, 0.29f, 0.29f, 1f));
        bool feedback = ModConfig.BarFeedback.Value;

        // An empty press tints the bar red and shakes it sideways, both easing out over 0.35 s.
        float e = now - _emptyAt;
        float red = feedback && e >= 0f && e < ShakeSeconds ? 1f - e / ShakeSeconds : 0f;

        float k = Screen.height / 1080f * ModConfig.BarScale.Value;
        float w = ModConfig.BarWidth.Value * k, h = ModConfig.BarHeight.Value * k;
        // Frame padding, also the gap between segments: a fifth of the height, at least 1 px.
        float pad = Math.Max(1f, h * 0.2f);
        int n = _segments.Count;
        float segW = Math.Max(0f, (w - 2f * pad - pad * (n - 1)) / n), segH = Math.Max(0f, h - 2f * pad);
        float shake = red > 0f ? MathF.Sin(e * 70f) * h * 0.6f * red : 0f;

        Sprite? sprite = BarSprite(now);
        Place(_back!, sprite, new Vector2(screen.x + shake, screen.y - ModConfig.BarOffset.Value * k), new Vector2(w, h));
        _back!.color = Color.Lerp(back, empty, red);
        for (int i = 0; i < n; i++)
        {
            Image img = _segments[i];
            float f = charges.SegmentFill(i);
            img.enabled = f > 0f;
            if (f <= 0f) continue;
            // Full slots in FillColor, the refilling one in ChargingColor, its width growing with
            // the refill.
            Place(img, sprite, new Vector2(pad + i * (segW + pad), pad), new Vector2(segW * f, segH));
            Color c = f >= 1f ? fill : charging;
            if (feedback && f >= 1f && _flashAt.TryGetValue(i, out float at) && now - at < FlashSeconds)
                c = Color.Lerp(flash, fill, (now - at) / FlashSeconds);
            img.color = Color.Lerp(c, empty, red);
        }
    }

    private static void Place(Image img, Sprite? sprite, Vector2 pos, Vector2 size)
    {
        img.sprite = sprite;
        img.type = sprite != null && sprite.border != Vector4.zero ? Image.Type.Sliced : Image.Type.Simple;
        RectTransform rt = img.rectTransform;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
    }

    /// <summary>Makes the canvas once (kept across scenes) and one segment image per slot.</summary>
    private void Build(int slots)
    {
        if (_root == null)
        {
            _segments.Clear();
            _root = new GameObject("SpellBrigadeDash_Bar");
            UnityEngine.Object.DontDestroyOnLoad(_root);
            _canvas = _root.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _group = _root.AddComponent<CanvasGroup>();
            // The frame hangs from its top centre, placed in screen pixels from the bottom left.
            _back = NewImage("Frame", _root.transform, new Vector2(0.5f, 1f));
        }
        while (_segments.Count < slots) _segments.Add(NewImage("Segment" + _segments.Count, _back!.transform, Vector2.zero));
        while (_segments.Count > slots)
        {
            UnityEngine.Object.Destroy(_segments[^1].gameObject);
            _segments.RemoveAt(_segments.Count - 1);
        }
    }

    private static Image NewImage(string name, Transform parent, Vector2 pivot)
    {
        var img = new GameObject(name).AddComponent<Image>();
        img.raycastTarget = false;
        RectTransform rt = img.rectTransform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = Vector2.zero;
        rt.pivot = pivot;
        return img;
    }

    /// <summary>
    /// Bar.GameSpriteName (one of the game's loaded sprites, searched again every 5 s until found),
    /// else the built-in pill when Bar.Rounded, else none (plain rectangles).
    /// </summary>
    private Sprite? BarSprite(float now)
    {
        string name = ModConfig.BarSpriteName.Value.Trim();
        string key = name + "|" + ModConfig.BarRounded.Value;
        bool wantsGame = name.Length > 0;
        if (key == _spriteKey && (!wantsGame || (_sprite != null && _sprite.name == name) || now < _spriteRetryAt)) return _sprite;
        _spriteKey = key;
        _spriteRetryAt = now + 5f;
        _sprite = null;
        if (wantsGame)
        {
            foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
                if (s != null && s.name == name) { _sprite = s; break; }
            if (_sprite != null) ModLog.Info($"Dash bar drawn with the game's sprite '{name}'.");
            else ModLog.WarnOnce("bar-sprite-" + name, $"Bar.GameSpriteName '{name}' is not among the game's loaded sprites (yet); using the built-in shape meanwhile.");
        }
        if (_sprite == null && ModConfig.BarRounded.Value) _sprite = FxAssets.Pill;
        return _sprite;
    }
}
