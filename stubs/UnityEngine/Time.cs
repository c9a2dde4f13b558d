// Stand-in for UnityEngine.Time, Screen, Application and Debug.
namespace UnityEngine;

/// <summary>
/// Screen size and app strings are fixed; logged exceptions also go to EngineHost.Exceptions.
/// </summary>
public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float timeScale { get; set; } = 1f;
}

public static class Screen
{
    public static int width { get; } = 1920;
    public static int height { get; } = 1080;
}

public static class Application
{
    public static string productName { get; } = "Stand-in Game";
    public static string version { get; } = "1.0.0";
    public static string unityVersion => "2022.3.0f1";
}

public static class Debug
{
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogException(Exception e) { EngineHost.Exceptions.Add(e); Console.Error.WriteLine(e); }
}
