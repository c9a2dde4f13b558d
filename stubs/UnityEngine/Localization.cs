// Stand-in for Unity's Localization package: string tables per locale (sharing one key set per
// collection), string lookup in the selected locale (English here; nothing changes it) and
// LocalizeStringEvent, which writes its text when enabled or given a new string.
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
    }

    public class LocalizedString
    {
        readonly string _table, _entry;
        public LocalizedString(string table, string entry) => (_table, _entry) = (table, entry);
        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(_table, _entry);
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new();
    }

    public class LocalizedStringDatabase
    {
        // The collection's table for the selected locale (else its first); a missing entry shows its key.
        public string GetLocalizedString(string table, string entry)
        {
            var tables = Resources.FindObjectsOfTypeAll<StringTable>().Where(t => t.TableCollectionName == table).ToList();
            var t = tables.FirstOrDefault(t => t.LocaleIdentifier.Code == "en") ?? tables.FirstOrDefault();
            return t?.GetEntry(entry)?.GetLocalizedString() ?? entry;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData : ScriptableObject
    {
        internal readonly HashSet<string> Keys = new();
        public string TableCollectionName { get; set; }
        public bool Contains(string key) => Keys.Contains(key);
    }

    public class StringTableEntry
    {
        internal StringTableEntry(string value) => Value = value;
        public string Value { get; set; }
        public string GetLocalizedString() => Value;
    }

    public class StringTable : ScriptableObject
    {
        readonly Dictionary<string, StringTableEntry> _entries = new();
        public SharedTableData SharedData { get; set; }
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public string TableCollectionName => SharedData?.TableCollectionName;

        public StringTableEntry GetEntry(string key) => _entries.GetValueOrDefault(key);

        // Adds or updates; a new key joins the collection's shared keys.
        public StringTableEntry AddEntry(string key, string localized)
        {
            SharedData?.Keys.Add(key);
            if (_entries.TryGetValue(key, out var e)) e.Value = localized;
            else _entries[key] = e = new StringTableEntry(localized);
            return e;
        }

        /// <summary>Stand-in only: a loaded table of a collection for one locale (new tables of the same
        /// collection share its key set). Fill it with AddEntry.</summary>
        public static StringTable StandInCreate(string collection, string localeCode = "en")
        {
            var shared = Resources.FindObjectsOfTypeAll<SharedTableData>().FirstOrDefault(s => s.TableCollectionName == collection)
                ?? new SharedTableData { TableCollectionName = collection, name = collection + " Shared Data" };
            return new StringTable { SharedData = shared, LocaleIdentifier = new LocaleIdentifier(localeCode), name = collection + "_" + localeCode };
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        LocalizedString _ref;

        public LocalizedString StringReference { set { _ref = value; if (isActiveAndEnabled) OnEnable(); } }
        /// <summary>Stand-in only: the text this event writes (what a scene's persistent OnUpdateString
        /// listener does; kept as a field so a copied object writes its own copy's text).</summary>
        public TMP_Text StandInText;

        void OnEnable() { if (_ref != null && StandInText != null) StandInText.text = _ref.GetLocalizedString(); }
    }
}
