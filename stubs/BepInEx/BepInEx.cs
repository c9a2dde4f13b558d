// Stand-in for the BepInEx IL2CPP loader: the plug-in attribute, BasePlugin, Paths, and
// StandInChainloader (stand-in only), the host's call that loads one plug-in.
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin]");
            Log = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), meta);
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Registers T and adds it to a new GameObject that survives scene loads.</summary>
        public T AddComponent<T>() where T : Component
        {
            ClassInjector.RegisterTypeInIl2Cpp<T>();
            var go = new GameObject(typeof(T).FullName);
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go.AddComponent<T>();
        }
    }

    /// <summary>Stand-in only: what the loader does for one plug-in.</summary>
    public static class StandInChainloader
    {
        public static T LoadPlugin<T>(string root) where T : BasePlugin, new()
        {
            Paths.BepInExRootPath = Path.GetFullPath(root);
            Directory.CreateDirectory(Paths.ConfigPath);
            ManualLogSource.OpenLogFile(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));
            var plugin = new T();
            plugin.Log.LogInfo($"Loading [{typeof(T).GetCustomAttribute<BepInPlugin>()!.Name}]");
            plugin.Load();
            return plugin;
        }
    }
}
