// Stand-in for the engine's player loop (stand-in only API): the host drives frames, scenes and shutdown.
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static partial class EngineHost
{
    static readonly List<(Object obj, float at)> _timed = new();
    internal static float levelLoadTime;

    /// Exceptions thrown by behaviour messages (Unity logs them and goes on).
    public static List<Exception> Exceptions { get; } = new();

    static partial void LatchInput();
    static partial void ResetInput();
    static partial void ResetPhysics();

    public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

    public static void Frame(float dt = 1f / 60f)
    {
        Time.unscaledDeltaTime = dt; Time.unscaledTime += dt;
        Time.deltaTime = dt * Time.timeScale; Time.time += Time.deltaTime;
        Time.frameCount++;
        LatchInput();
        foreach (var t in _timed.Where(t => t.at <= Time.time).ToArray()) { _timed.Remove(t); Object.Destroy(t.obj); }
        var all = Object.Live.OfType<MonoBehaviour>().ToArray();
        foreach (var b in all) if (b.isActiveAndEnabled && !b.started) { b.started = true; b.Send("Start"); }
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
        foreach (var b in Object.Live.OfType<MonoBehaviour>().ToArray()) b.Send("OnApplicationQuit");
    }

    public static void Reset()
    {
        foreach (var o in Object.Live.ToArray()) Object.DestroyImmediate(o);
        Object.Live.Clear(); Object.PendingDestroy.Clear(); _timed.Clear(); Exceptions.Clear();
        Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1;
        levelLoadTime = 0; SortingLayer.Clear();
        ResetInput();
        ResetPhysics();
    }

    public static void LoadScene(string name)
    {
        foreach (var o in Object.Live.ToArray())
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null ? !go.transform.root.gameObject.dontDestroyOnLoad : false) Object.DestroyImmediate(o);
        }
        Object.PendingDestroy.Clear();
        SceneManager.Activate(name);
        levelLoadTime = Time.time;
    }

    internal static void DestroyAt(Object obj, float at) => _timed.Add((obj, at));
}
