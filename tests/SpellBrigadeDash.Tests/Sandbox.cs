using System.Reflection;
using System.Runtime.Loader;

// Sessions share the process (native tables, Harmony), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpellBrigadeDash.Tests;

/// <summary>
/// Runs a test body in a fresh load context holding the plug-in, the stand-ins and this assembly,
/// so each test starts a new game session (the plug-in's statics, patches and the engine's scene
/// are per session, as in the game). The body is a lambda that captures nothing.
/// </summary>
internal static class Sandbox
{
    private static readonly HashSet<string> Own = new()
    {
        "SpellBrigadeDash", "SpellBrigadeDash.Tests", "Il2CppInterop.Runtime", "UnityEngine",
        "Unity.InputSystem", "BepInEx", "FMODUnity", "Assembly-CSharp",
    };

    // withoutFmod: FMODUnity is left to the default context, so the session has no FMOD of its own
    // (the types there use the default UnityEngine: such a body uses no FMODUnity member typed with them).
    private sealed class Context(bool withoutFmod) : AssemblyLoadContext
    {
        protected override Assembly? Load(AssemblyName name) =>
            Own.Contains(name.Name!) && !(withoutFmod && name.Name == "FMODUnity") ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    public static void Run(Action body, bool withoutFmod = false)
    {
        var m = body.Method;
        var asm = new Context(withoutFmod).LoadFromAssemblyName(typeof(Sandbox).Assembly.GetName());
        var type = asm.GetType(m.DeclaringType!.FullName!, throwOnError: true)!;
        var method = type.GetMethod(m.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!;
        object? target = m.IsStatic ? null
            : type.GetField("<>9", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null)
              ?? Activator.CreateInstance(type, nonPublic: true);
        try { method.Invoke(target, null); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
