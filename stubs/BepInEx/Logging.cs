// Stand-in for BepInEx's logging: a ManualLogSource writes "[Level  :Source] text" to the
// console and to the loader's LogOutput.log.
namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    private static StreamWriter _file;
    private static readonly object Lock = new();

    /// <summary>Stand-in only: starts a fresh log file (the loader does this at start).</summary>
    public static void OpenLogFile(string path)
    {
        lock (Lock)
        {
            _file?.Dispose();
            _file = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }
    }

    private void Log(string level, object data)
    {
        var line = $"[{level,-7}:{sourceName,10}] {data}";
        lock (Lock)
        {
            Console.WriteLine(line);
            _file?.WriteLine(line);
        }
    }

    public void LogError(object data) => Log("Error", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogInfo(object data) => Log("Info", data);
    public void LogDebug(object data) => Log("Debug", data);
}
