// Stand-in for BepInEx's logging: a ManualLogSource writes "[Level  :Source] text" to the
// console and to the loader's LogOutput.log.
namespace BepInEx.Logging;

[Flags]
public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

public class ManualLogSource(string sourceName)
{
    private static StreamWriter _file;
    private static readonly object Lock = new();

    public string SourceName { get; } = sourceName;

    /// <summary>Stand-in only: starts a fresh log file (the loader does this at start).</summary>
    public static void OpenLogFile(string path)
    {
        lock (Lock)
        {
            _file?.Dispose();
            _file = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }
    }

    public void Log(LogLevel level, object data)
    {
        var line = $"[{level,-7}:{SourceName,10}] {data}";
        lock (Lock)
        {
            Console.WriteLine(line);
            _file?.WriteLine(line);
        }
    }

    public void LogFatal(object data) => Log(LogLevel.Fatal, data);
    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogMessage(object data) => Log(LogLevel.Message, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogDebug(object data) => Log(LogLevel.Debug, data);
}
