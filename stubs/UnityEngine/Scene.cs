// Stand-in for UnityEngine.SceneManagement: the active scene (EngineHost.LoadScene switches it).
namespace UnityEngine.SceneManagement;

/// <summary>
/// Activation swaps in the named scene with the next handle.
/// </summary>
public struct Scene
{
    public string name { get; internal set; }
    public int handle { get; internal set; }
}

public static class SceneManager
{
    static Scene _active = new() { name = "SampleScene", handle = 1 };
    public static Scene GetActiveScene() => _active;
    internal static void Activate(string name) => _active = new Scene { name = name, handle = _active.handle + 1 };
}
