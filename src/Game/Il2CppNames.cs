/*
 * The game objects' class names, read through the interop runtime's class calls, and the interop
 * types that stand for them: looked up by full or short name among the loaded assemblies, cached.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace SpellBrigadeDash.Game;

internal static class Il2CppNames
{
    // Engine, runtime and loader assemblies (name prefixes); the mod's own are left out too.
    private static readonly string[] NotGame =
    {
        "UnityEngine", "Unity.", "Il2Cpp", "BepInEx", "FMOD", "System", "Microsoft", "mscorlib",
        "netstandard", "Mono", "0Harmony", "SpellBrigadeDash",
    };

    private static readonly Dictionary<string, Type?> Found = new();
    private static readonly Dictionary<Assembly, bool> GameAsm = new();
    private static readonly Dictionary<Type, MethodInfo?> Casts = new();
    private static readonly MethodInfo TryCast = typeof(Il2CppObjectBase).GetMethod(nameof(Il2CppObjectBase.TryCast))!;

    public static IntPtr ClassOf(Il2CppObjectBase obj) =>
        obj == null || obj.Pointer == IntPtr.Zero ? IntPtr.Zero : IL2CPP.il2cpp_object_get_class(obj.Pointer);

    /// <summary>"Namespace.Name", or just the name when the class has no namespace.</summary>
    public static string ClassName(IntPtr klass)
    {
        if (klass == IntPtr.Zero) return "?";
        var ns = Marshal.PtrToStringUTF8(IL2CPP.il2cpp_class_get_namespace(klass));
        var name = Marshal.PtrToStringUTF8(IL2CPP.il2cpp_class_get_name(klass)) ?? "?";
        return string.IsNullOrEmpty(ns) ? name : ns + "." + name;
    }

    public static string FullName(Il2CppObjectBase obj) => ClassName(ClassOf(obj));

    public static string ShortName(Il2CppObjectBase obj)
    {
        var klass = ClassOf(obj);
        return klass == IntPtr.Zero ? "?" : Marshal.PtrToStringUTF8(IL2CPP.il2cpp_class_get_name(klass)) ?? "?";
    }

    /// <summary>The object's own class, then its bases up to the root, as full names.</summary>
    public static List<string> Chain(Il2CppObjectBase obj)
    {
        var chain = new List<string>();
        for (var k = ClassOf(obj); k != IntPtr.Zero; k = IL2CPP.il2cpp_class_get_parent(k)) chain.Add(ClassName(k));
        return chain;
    }

    /// <summary>
    /// The interop type for a class name: the full name with interop's "Il2Cpp" namespace prefix,
    /// then as given, then the short name (game types first). Null when none.
    /// </summary>
    public static Type? FindInteropType(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (Found.TryGetValue(name, out var hit)) return hit;
        var asms = Loaded().Where(a => !a.IsDynamic && a != typeof(Il2CppNames).Assembly).ToList();
        Type? type = null;
        foreach (var full in new[] { "Il2Cpp" + name, name })
            foreach (var a in asms)
                try { type ??= a.GetType(full, false); } catch { }
        type ??= asms.SelectMany(Types).Where(t => t.Name == name).OrderBy(t => IsGameType(t) ? 0 : 1).FirstOrDefault();
        return Found[name] = type;
    }

    /// <summary>The object as its own interop type, so its members can be read; null when unknown.</summary>
    public static object? WrapAsOwnType(Il2CppObjectBase component, out Type? type)
    {
        type = FindInteropType(FullName(component));
        var wrapped = type == null ? null : Wrap(component, type);
        if (wrapped == null) type = null;
        return wrapped;
    }

    /// <summary>obj.TryCast&lt;type&gt;(), or null when it doesn't cast.</summary>
    public static object? Wrap(Il2CppObjectBase obj, Type type)
    {
        if (obj == null) return null;
        if (!Casts.TryGetValue(type, out var cast))
        {
            try { cast = TryCast.MakeGenericMethod(type); } catch { cast = null; }
            Casts[type] = cast;
        }
        try { return cast?.Invoke(obj, null); }
        catch { return null; }
    }

    // The game's own: an interop assembly's types (Assembly-CSharp, or one that references the
    // interop runtime) outside the NotGame list.
    public static bool IsGameType(Type type) => IsGameAssembly(type.Assembly);

    public static List<Type> GameTypes() => Loaded().Where(IsGameAssembly).SelectMany(Types).ToList();

    // The assemblies loaded beside the mod (its own load context: the game's one context).
    private static IEnumerable<Assembly> Loaded() =>
        System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Il2CppNames).Assembly)!.Assemblies;

    private static bool IsGameAssembly(Assembly a)
    {
        if (GameAsm.TryGetValue(a, out var game)) return game;
        var n = a.GetName().Name ?? "";
        game = n == "Assembly-CSharp" || !a.IsDynamic && a != typeof(Il2CppNames).Assembly
            && !NotGame.Any(p => n.StartsWith(p, StringComparison.OrdinalIgnoreCase))
            && a.GetReferencedAssemblies().Any(r => r.Name == "Il2CppInterop.Runtime");
        return GameAsm[a] = game;
    }

    private static IEnumerable<Type> Types(Assembly a)
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null)!; }
        catch { return Type.EmptyTypes; }
    }
}
