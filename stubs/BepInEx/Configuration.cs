// Stand-in for BepInEx's configuration: a ConfigFile in BepInEx's INI-like format. Bind takes the
// value already in the file (converted to the setting's type, clamped by its acceptable values);
// Save writes every section with each setting's description, type and default; setting a value
// saves the file when SaveOnConfigSet is on (the default).
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigDefinition(string section, string key) : IEquatable<ConfigDefinition>
{
    public string Section { get; } = section.Trim();
    public string Key { get; } = key.Trim();
    public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
{
    public static ConfigDescription Empty { get; } = new("");
    public string Description { get; } = description ?? "";
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    public object[] Tags { get; } = tags ?? [];
}

public abstract class AcceptableValueBase(Type valueType)
{
    public Type ValueType { get; } = valueType;
    public abstract object Clamp(object value);
    public abstract bool IsValid(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase(typeof(T)) where T : IComparable
{
    public T MinValue { get; } = minValue;
    public T MaxValue { get; } = maxValue;
    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
    public override string ToDescriptionString() => $"# Acceptable value range: From {Text(MinValue)} to {Text(MaxValue)}";
    private static string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = configFile; Definition = definition; SettingType = settingType;
        Description = description ?? ConfigDescription.Empty;
        DefaultValue = ClampValue(defaultValue);
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ConfigFile.ToText(BoxedValue);
    public void SetSerializedValue(string value) => BoxedValue = ConfigFile.FromText(value, SettingType);

    protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;

    public void WriteDescription(TextWriter w)
    {
        if (Description.Description.Length > 0) w.WriteLine("## " + Description.Description.Replace("\n", "\n## "));
        w.WriteLine("# Setting type: " + SettingType.Name);
        w.WriteLine("# Default value: " + ConfigFile.ToText(DefaultValue));
        if (Description.AcceptableValues != null) w.WriteLine(Description.AcceptableValues.ToDescriptionString());
        else if (SettingType.IsEnum) w.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description) { _value = (T)DefaultValue; }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => _value;
        set
        {
            value = (T)ClampValue(value);
            if (Equals(_value, value)) return;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnSettingChanged();
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigFile
{
    private readonly BepInPlugin _owner;
    private readonly List<ConfigEntryBase> _entries = new();
    // Values in the file that no Bind has claimed yet (kept, and written back by Save).
    private readonly Dictionary<ConfigDefinition, string> _orphans = new();

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    public void Reload()
    {
        _orphans.Clear();
        string section = "";
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            var def = new ConfigDefinition(section, line[..eq]);
            var value = line[(eq + 1)..].Trim();
            var entry = _entries.Find(e => e.Definition.Equals(def));
            if (entry == null) _orphans[def] = value;
            else Apply(entry, value);
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var def = new ConfigDefinition(section, key);
        if (_entries.Find(e => e.Definition.Equals(def)) is { } found)
            return found as ConfigEntry<T> ?? throw new InvalidOperationException($"{def} is bound as {found.SettingType.Name}");
        var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
        _entries.Add(entry);
        if (_orphans.Remove(def, out var text)) Apply(entry, text);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    public void Save()
    {
        var w = new StringWriter { NewLine = "\n" };
        if (_owner != null) w.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n## Plugin GUID: {_owner.GUID}\n");
        var lines = _entries.Select(e => (e.Definition, Entry: e, Text: e.GetSerializedValue()))
            .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
        foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            w.WriteLine($"[{section.Key}]\n");
            foreach (var l in section)
            {
                l.Entry?.WriteDescription(w);
                w.WriteLine($"{l.Definition.Key} = {l.Text}\n");
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
        File.WriteAllText(ConfigFilePath, w.ToString(), new UTF8Encoding(false));
    }

    internal void OnSettingChanged() { if (SaveOnConfigSet) Save(); }

    private static void Apply(ConfigEntryBase entry, string text)
    {
        try { entry.SetSerializedValue(text); }
        catch (Exception e) { Console.WriteLine($"[Warning:     Config] {entry.Definition} = '{text}' is not a {entry.SettingType.Name}, default kept ({e.Message})"); }
    }

    internal static string ToText(object value) => value switch
    {
        bool b => b ? "true" : "false",
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
    };

    internal static object FromText(string text, Type type) =>
        type == typeof(string) ? text
        : type.IsEnum ? Enum.Parse(type, text, true)
        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}
