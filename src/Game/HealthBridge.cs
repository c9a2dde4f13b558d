using System.Reflection;
using System.Text.RegularExpressions;
using SpellBrigadeDash.Core;

namespace SpellBrigadeDash.Game;

/// <summary>
/// The dash's HP cost: reads current and max HP from the wizard's components by the
/// [GameHooks] HealthMembers / MaxHealthMembers names (first name that any component has wins;
/// fields or properties of type float, int or double) and writes the lowered HP back in the
/// member's own type.
/// </summary>
internal static class HealthBridge
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
    private static readonly Regex HealthLike = new("(health|hp|life)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    public static string Status { get; private set; } = "not used yet";

    /// <summary>Takes DashTuning.HealthCost of the wizard's HP; returns the HP actually taken.</summary>
    public static float ApplyCost(PlayerInfo p, float fraction)
    {
        try
        {
            var cur = Find(p, ModConfig.HealthMembers.Value, writable: true);
            var max = Find(p, ModConfig.MaxHealthMembers.Value, writable: false);
            if (cur == null || max == null)
            {
                Status = cur == null
                    ? "no writable current-HP member found (GameHooks.HealthMembers); dashes cost no HP"
                    : "no max-HP member found (GameHooks.MaxHealthMembers); dashes cost no HP";
                return 0f;
            }
            float hp = Get(cur.Value), top = Get(max.Value);
            float cost = DashTuning.HealthCost(fraction, hp, top);
            // Read back, so an int member's truncation is counted as taken.
            if (cost > 0f) Set(cur.Value, hp - cost);
            float left = cost > 0f ? Get(cur.Value) : hp;
            Status = $"{cur.Value.Where} = {left:0.##} of {max.Value.Where} = {top:0.##}";
            return hp - left;
        }
        catch (Exception ex)
        {
            Status = "failed: " + (ex.InnerException ?? ex).Message;
            return 0f;
        }
    }

    /// <summary>Every numeric health-like member on the wizard's components, with its value.</summary>
    public static List<string> DescribeCandidates(PlayerInfo p)
    {
        var lines = new List<string>();
        var cur = ModConfig.SplitList(ModConfig.HealthMembers.Value);
        var max = ModConfig.SplitList(ModConfig.MaxHealthMembers.Value);
        foreach (var v in p.Views)
        {
            if (v.Wrapped == null || v.InteropType == null) continue;
            foreach (var m in v.InteropType.GetMembers(Flags))
            {
                if (!IsNumeric(m, false) || !HealthLike.IsMatch(m.Name)) continue;
                string value;
                try { value = Get((v.Wrapped, m, "")).ToString("0.##"); }
                catch (Exception ex) { value = "? (" + (ex.InnerException ?? ex).GetType().Name + ")"; }
                string tag = cur.Contains(m.Name) ? "  [HealthMembers]" : max.Contains(m.Name) ? "  [MaxHealthMembers]" : "";
                lines.Add($"{v.ShortName}.{m.Name} ({TypeOf(m).Name}) = {value}{tag}");
            }
        }
        if (lines.Count == 0) lines.Add("(no numeric health-like member on the wizard's components)");
        return lines;
    }

    /// <summary>Names in config order, each tried on every component; the first hit wins.</summary>
    private static (object Target, MemberInfo Info, string Where)? Find(PlayerInfo p, string names, bool writable)
    {
        foreach (string name in ModConfig.SplitList(names))
            foreach (var v in p.Views)
            {
                if (v.Wrapped == null || v.InteropType == null) continue;
                MemberInfo? m = v.InteropType.GetMembers(Flags).FirstOrDefault(x => x.Name == name && IsNumeric(x, writable));
                if (m != null) return (v.Wrapped, m, $"{v.ShortName}.{name}");
            }
        return null;
    }

    private static bool IsNumeric(MemberInfo m, bool writable)
    {
        if (m is PropertyInfo pi && (!pi.CanRead || (writable && !pi.CanWrite) || pi.GetIndexParameters().Length > 0)) return false;
        if (m is FieldInfo fi && writable && fi.IsInitOnly) return false;
        if (m is not (PropertyInfo or FieldInfo)) return false;
        Type t = TypeOf(m);
        return t == typeof(float) || t == typeof(int) || t == typeof(double);
    }

    private static Type TypeOf(MemberInfo m) => m is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)m).FieldType;

    private static float Get((object Target, MemberInfo Info, string Where) m) =>
        Convert.ToSingle(m.Info is PropertyInfo pi ? pi.GetValue(m.Target) : ((FieldInfo)m.Info).GetValue(m.Target));

    private static void Set((object Target, MemberInfo Info, string Where) m, float value)
    {
        object boxed = NumberBox.As(value, TypeOf(m.Info));
        if (m.Info is PropertyInfo pi) pi.SetValue(m.Target, boxed);
        else ((FieldInfo)m.Info).SetValue(m.Target, boxed);
    }
}
