// Stand-in for Il2CppInterop's ClassInjector: registering a managed class with IL2CPP. Here it
// records the type (it must be an interop type).
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.Injection;

public static class ClassInjector
{
    private static readonly HashSet<Type> Registered = new();

    public static void RegisterTypeInIl2Cpp<T>() where T : class => RegisterTypeInIl2Cpp(typeof(T));

    public static void RegisterTypeInIl2Cpp(Type type)
    {
        if (!typeof(Il2CppObjectBase).IsAssignableFrom(type))
            throw new ArgumentException($"{type.FullName} does not derive from an IL2CPP type");
        lock (Registered) Registered.Add(type);
    }

    public static bool IsTypeRegisteredInIl2Cpp(Type type) { lock (Registered) return Registered.Contains(type); }
}
