// Stand-in for UnityEngine.Time, Screen, Application and Debug.
namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float realtimeSinceStartup => unscaledTime;
    public static float timeSinceLevelLoad => time - EngineHost.levelLoadTime;
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
}

public static class Screen
{
    public static int width { get; internal set; } = 1920;
    public static int height { get; internal set; } = 1080;
}

public static class Application
{
    public static string productName { get; internal set; } = "Stand-in Game";
    public static string version { get; internal set; } = "1.0.0";
    public static string unityVersion => "2022.3.0f1";
    public static bool isPlaying => true;
    public static string dataPath => AppContext.BaseDirectory;
    public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "standin-persistent");
    public static int targetFrameRate { get; set; } = -1;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    public static void LogException(Exception e) { EngineHost.Exceptions.Add(e); Console.Error.WriteLine(e); }
}
