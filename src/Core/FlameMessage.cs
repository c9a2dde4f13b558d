/*
 * Text form of one fire-trail patch: ground position, radius, lifetime and per-tick damage, behind
 * a protocol tag and separated by semicolons. Encode writes invariant-culture numbers with few
 * decimals. Decode rejects anything malformed and clamps radius, life and damage, so every decoded
 * value is finite and within its cap.
 */
using System;
using System.Globalization;

namespace SpellBrigadeDash.Core;

// The Blazing Dash trail's wire text. Pure, so encoding and decoding can be checked under
// the repo-local `dotnet` runtime.
public readonly record struct FlameMessage(float X, float Z, float Radius, float Life, float PerTick)
{
    public const string Protocol = "D1";

    // Sanity caps on received text, not gameplay tuning.
    public const float MaxRadius = 10f;
    public const float MaxLife = 10f;
    public const float MaxPerTick = 100000f;

    public string Encode()
    {
        // Invariant culture makes the output match Decode's parsing whatever the machine's locale;
        // precision is cut, so an X of 1.234 travels as "1.23".
        return string.Create(CultureInfo.InvariantCulture,
            $"{Protocol};{X:0.##};{Z:0.##};{Radius:0.###};{Life:0.##};{PerTick:0.#}");
    }

    public static FlameMessage? Decode(string? text)
    {
        // The length bound rejects oversized text before any splitting or parsing.
        if (string.IsNullOrEmpty(text) || text.Length > 128)
        {
            return null;
        }
        string[] parts = text.Split(';');
        if (parts.Length != 6 || parts[0] != Protocol)
        {
            return null;
        }
        if (!Num(parts[1], out float x) || !Num(parts[2], out float z)
            || !Num(parts[3], out float r) || !Num(parts[4], out float life)
            || !Num(parts[5], out float tick))
        {
            return null;
        }
        // X and Z are not clamped; only radius, life and damage are bounded, and negative values
        // among them become 0.
        return new FlameMessage(x, z, Math.Clamp(r, 0f, MaxRadius),
            Math.Clamp(life, 0f, MaxLife), Math.Clamp(tick, 0f, MaxPerTick));
    }

    private static bool Num(string s, out float v)
    {
        // IsFinite rejects NaN and infinity, which TryParse with NumberStyles.Float can accept.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
            && float.IsFinite(v);
    }
}
