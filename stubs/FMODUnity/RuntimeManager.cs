// Stand-in for FMOD for Unity (assembly FMODUnity): RuntimeManager.PlayOneShot and the Studio
// system's banks and events. Stand-in only: StandInLoadBank registers event paths, Played records
// every one-shot played.
using UnityEngine;

namespace FMODUnity
{
    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem { get; } = new();

        /// <summary>Stand-in only: every one-shot played, in order.</summary>
        public static List<(string Path, Vector3 Position)> Played { get; } = new();

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            if (StudioSystem.Find(path) == null) throw new EventNotFoundException(path);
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

namespace FMOD
{
    public enum RESULT { OK, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public class System
    {
        internal readonly List<Bank> Banks = new();

        internal EventDescription Find(string path)
        {
            foreach (var b in Banks)
                foreach (var e in b.Events)
                    if (e.Path == path) return e;
            return null;
        }

        public RESULT getBankList(out Bank[] array) { array = Banks.ToArray(); return RESULT.OK; }

        public RESULT getEvent(string path, out EventDescription description)
        {
            description = Find(path);
            return description != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }

    public class Bank
    {
        internal readonly string Path;
        internal readonly List<EventDescription> Events = new();
        internal Bank(string path) { Path = path; }
        public RESULT getPath(out string path) { path = Path; return RESULT.OK; }
        public RESULT getEventList(out EventDescription[] array) { array = Events.ToArray(); return RESULT.OK; }
    }

    public class EventDescription
    {
        internal readonly string Path;
        internal EventDescription(string path) { Path = path; }
        public RESULT getPath(out string path) { path = Path; return RESULT.OK; }
    }
}
