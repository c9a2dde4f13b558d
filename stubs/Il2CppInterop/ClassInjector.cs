// Stand-in for Il2CppInterop's ClassInjector: registering a managed class with IL2CPP. Here it
// only checks that the class is an interop type.
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.Injection;

public static class ClassInjector
{
    public static void RegisterTypeInIl2Cpp<T>() where T : class
    {
        if (!typeof(Il2CppObjectBase).IsAssignableFrom(typeof(T)))
            throw new ArgumentException($"{typeof(T).FullName} does not derive from an IL2CPP type");
    }
}
