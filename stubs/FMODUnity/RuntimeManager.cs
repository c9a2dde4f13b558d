// Stand-in for FMOD for Unity (assembly FMODUnity): RuntimeManager.PlayOneShot and the Studio
// system's banks and events. Stand-in only: StandInLoadBank registers event paths, Played records
// every one-shot played.
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem { get; } = new();

        /// <summary>Stand-in only: every one-shot played, in order.</summary>
        public static List<(string Path, Vector3 Position)> Played { get; } = new();

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            if (StudioSystem.Find(path) == null) throw new ArgumentException("[FMOD] Event not found: " + path);
            Played.Add((path, position));
        }

        /// <summary>Stand-in only: loads (or extends) a bank holding these event paths.</summary>
        public static void StandInLoadBank(string bankPath, params string[] eventPaths)
        {
            var bank = StudioSystem.Banks.Find(b => b.Path == bankPath);
            if (bank == null) StudioSystem.Banks.Add(bank = new FMOD.Studio.Bank(bankPath));
            foreach (var p in eventPaths)
                if (StudioSystem.Find(p) == null) bank.Events.Add(new FMOD.Studio.EventDescription(p));
        }
    }
}

namespace FMOD.Studio
{
    public class System
    {
        internal readonly List<Bank> Banks = new();

        internal EventDescription Find(string path) => Banks.SelectMany(b => b.Events).FirstOrDefault(e => e.Path == path);

        public void getBankList(out Bank[] array) => array = Banks.ToArray();
    }

    public class Bank(string path)
    {
        internal readonly string Path = path;
        internal readonly List<EventDescription> Events = new();
        public void getEventList(out EventDescription[] array) => array = Events.ToArray();
    }

    public class EventDescription(string path)
    {
        internal readonly string Path = path;
        public void getPath(out string path) => path = Path;
    }
}
