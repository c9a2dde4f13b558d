/*
 * Reads boolean state from game components by member name through reflection, so callers can probe
 * a condition without knowing which component type defines it. TryReadAnyBool tries several names
 * in turn, and TryReadBool tries one name across each view in order. Both get their getters from
 * BoolGetter, which looks each type and name up once and keeps the result in a shared static
 * cache. SelfAndGameBases walks a type's base chain separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace SpellBrigadeDash.Game;

internal static class Reflect
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
    /// <summary>
    /// Keyed by type and plain member name; a null entry means the lookup already found nothing, so
    /// it is not repeated.
    /// </summary>
    private static readonly Dictionary<(Type, string), Func<object, bool>?> BoolCache = new();

    /// <summary>
    /// Reads a bool from the first component in `views` that has a member with that name (property,
    /// field, or zero-arg method). Prefix the name with '!' to invert. Returns false if nothing found.
    /// </summary>
    public static bool TryReadBool(IEnumerable<ComponentView> views, string memberName, out bool value, out string where)
    {
        // For example, "!IsDead" looks up IsDead, and a true result is returned as false.
        var (name, invert) = memberName.StartsWith('!') ? (memberName[1..], true) : (memberName, false);
        foreach (var v in views)
        {
            if (v.Wrapped == null || v.InteropType == null)
                continue;
            var getter = BoolGetter(v.InteropType, name);
            if (getter == null)
                continue;
            try
            {
                // If the getter throws, the catch below skips this view and the next one is tried.
                value = getter(v.Wrapped) ^ invert;
                where = $"{v.ShortName}.{name}";
                return true;
            }
            catch { }
        }
        value = false;
        where = "";
        return false;
    }

    public static bool TryReadAnyBool(IEnumerable<ComponentView> views, IEnumerable<string> memberNames, out bool value, out string where)
    {
        // Materialised once so the views can be enumerated again for every name.
        var list = views as IList<ComponentView> ?? views.ToList();
        // Names are tried in the given order, and the first one that resolves on any view wins.
        foreach (var m in memberNames)
            if (TryReadBool(list, m, out value, out where))
                return true;
        value = false;
        where = "";
        return false;
    }

    public static Func<object, bool>? BoolGetter(Type type, string name)
    {
        if (BoolCache.TryGetValue((type, name), out var cached))
            return cached;
        Func<object, bool>? getter = null;
        try
        {
            // Indexed properties are excluded because the getter passes no index arguments.
            var prop = type.GetProperties(Flags).FirstOrDefault(p => p.Name == name && p.PropertyType == typeof(bool) && p.CanRead && p.GetIndexParameters().Length == 0);
            if (prop != null)
            {
                getter = o => (bool)prop.GetValue(o)!;
            }
            else
            {
                var field = type.GetFields(Flags).FirstOrDefault(f => f.Name == name && f.FieldType == typeof(bool));
                if (field != null)
                {
                    getter = o => (bool)field.GetValue(o)!;
                }
                else
                {
                    var method = type.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.ReturnType == typeof(bool) && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
                    if (method != null)
                        getter = o => (bool)method.Invoke(o, null)!;
                }
            }
        }
        catch (Exception e)
        {
            ModLog.Debug($"BoolGetter({type.Name}.{name}) failed: {e.Message}");
        }
        // Also stored when null, including after an exception, so a failing lookup is only
        // attempted once.
        BoolCache[(type, name)] = getter;
        return getter;
    }

    /// <summary>Yields t and its managed base types while they are game types (stop at Il2CppObjectBase).</summary>
    public static IEnumerable<Type> SelfAndGameBases(Type type)
    {
        for (var t = type; t != null && t != typeof(object) && t != typeof(Il2CppObjectBase); t = t.BaseType)
        {
            // Stops at the first non-game base, so game types above it are never yielded.
            if (!Il2CppNames.IsGameType(t))
                yield break;
            yield return t;
        }
    }
}
