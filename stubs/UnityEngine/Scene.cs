// Stand-in for UnityEngine.SceneManagement: the active scene (EngineHost.LoadScene switches it).
namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
    public int handle { get; internal set; }
    public int buildIndex { get; internal set; }
    public bool isLoaded { get; internal set; }
    public bool IsValid() => handle != 0;
    public GameObject[] GetRootGameObjects() { var h = handle; return GameObject.Roots().Where(g => g.sceneHandle == h && !g.dontDestroyOnLoad).ToArray(); }
    public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
    public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    public override bool Equals(object o) => o is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
}

public static class SceneManager
{
    static Scene _active = new() { name = "SampleScene", handle = 1, buildIndex = 0, isLoaded = true };
    static readonly List<string> _names = new() { "SampleScene" };
    internal static int activeHandle => _active.handle;
    public static int sceneCount => 1;
    public static Scene GetActiveScene() => _active;
    internal static Scene ByHandle(int h) => h == _active.handle ? _active : new Scene { name = "DontDestroyOnLoad", handle = h, buildIndex = -1, isLoaded = true };

    internal static void Activate(string name)
    {
        if (!_names.Contains(name)) _names.Add(name);
        _active = new Scene { name = name, handle = _active.handle + 1, buildIndex = _names.IndexOf(name), isLoaded = true };
    }
}
