// Stand-in for the engine's player loop (stand-in only API): the host drives frames, scenes and shutdown.
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static partial class EngineHost
{
    /// Exceptions thrown by behaviour messages (Unity logs them and goes on).
    public static List<Exception> Exceptions { get; } = new();

    public static void Frame(float dt = 1f / 60f)
    {
        Time.unscaledDeltaTime = dt; Time.unscaledTime += dt;
        Time.deltaTime = dt * Time.timeScale; Time.time += Time.deltaTime;
        LatchInput();
        var all = Object.Live.OfType<MonoBehaviour>().ToArray();
        foreach (var b in all) if (b.isActiveAndEnabled && !b.started) { b.started = true; b.Send("Start"); }
        // FixedUpdate is never sent here, while Unity's player loop also sends it.
        foreach (var b in all) if (b.isActiveAndEnabled && b.started) b.Send("Update");
        foreach (var b in all) if (b.isActiveAndEnabled && b.started) b.Send("LateUpdate");
        Object.FlushDestroyed();
    }

    public static void Run(float seconds, float dt = 1f / 60f)
    {
        for (int i = 0, n = (int)MathF.Round(seconds / dt); i < n; i++) Frame(dt);
    }

    public static void Quit()
    {
        // Only OnApplicationQuit is sent here, while Unity then also disables and destroys every
        // object.
        foreach (var b in Object.Live.OfType<MonoBehaviour>().ToArray()) b.Send("OnApplicationQuit");
    }

    public static void LoadScene(string name)
    {
        foreach (var o in Object.Live.ToArray())
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null && !go.transform.root.gameObject.dontDestroyOnLoad) Object.DestroyImmediate(o);
        }
        SceneManager.Activate(name);
    }
}
