// Stand-in for BepInEx's configuration: a ConfigFile in BepInEx's INI-like format. Bind takes the
// value already in the file (converted to the setting's type, clamped by its acceptable values);
// Save writes every section with each setting's description, type and default; Bind and setting
// a value save the file.
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>
/// A small configuration store: values are read from the file when it is opened, claimed by section
/// and key through Bind, and the whole file is saved after each Bind or change.
/// </summary>
public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
{
    public string Description { get; } = description ?? "";
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

/// <summary>
/// Unlike BepInEx, whose constructor throws when minValue is above maxValue, this stub has no such
/// check.
/// </summary>
public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    public override string ToDescriptionString() => $"# Acceptable value range: From {ConfigFile.ToText(minValue)} to {ConfigFile.ToText(maxValue)}";
}

public abstract class ConfigEntryBase
{
    internal readonly ConfigFile File;
    internal readonly (string Section, string Key) Definition;
    internal readonly ConfigDescription Description;
    internal readonly Type SettingType;

    protected ConfigEntryBase(ConfigFile file, (string, string) definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        (File, Definition, SettingType, Description) = (file, definition, settingType, description ?? new(""));
        DefaultValue = ClampValue(defaultValue);
    }

    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;

    internal void WriteDescription(TextWriter w)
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

    internal ConfigEntry(ConfigFile file, (string, string) definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description) { _value = (T)DefaultValue; }

    public T Value
    {
        get => _value;
        // This stub saves on every change, and has no SettingChanged event and no SaveOnConfigSet
        // switch, unlike BepInEx.
        set
        {
            value = (T)ClampValue(value);
            if (Equals(_value, value)) return;
            _value = value;
            File.Save();
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigFile
{
    private readonly string _path;
    private readonly BepInPlugin _owner;
    private readonly List<ConfigEntryBase> _entries = new();
    // Values in the file that no Bind has claimed yet (kept, and written back by Save).
    private readonly Dictionary<(string, string), string> _orphans = new();

    public ConfigFile(string configPath, BepInPlugin ownerMetadata)
    {
        (_path, _owner) = (Path.GetFullPath(configPath), ownerMetadata);
        if (!System.IO.File.Exists(_path)) return;
        string section = "";
        foreach (var raw in System.IO.File.ReadAllLines(_path))
        {
            var line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
            else if (eq > 0) _orphans[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        // Names are trimmed here, while BepInEx throws for a section or key with leading or
        // trailing whitespace or with characters such as '=' or brackets.
        var def = (section.Trim(), key.Trim());
        if (_entries.Find(e => e.Definition == def) is { } found) return (ConfigEntry<T>)found;
        var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
        _entries.Add(entry);
        if (_orphans.Remove(def, out var text))
            try { entry.BoxedValue = FromText(text, typeof(T)); }
            catch (Exception e) { Console.WriteLine($"[Warning:     Config] {def.Item1}.{def.Item2} = '{text}' is not a {typeof(T).Name}, default kept ({e.Message})"); }
        Save();
        return entry;
    }

    public void Save()
    {
        var w = new StringWriter { NewLine = "\n" };
        w.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n## Plugin GUID: {_owner.GUID}\n");
        var lines = _entries.Select(e => (e.Definition, Entry: e, Text: ToText(e.BoxedValue)))
            .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
        foreach (var section in lines.GroupBy(l => l.Definition.Item1).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            w.WriteLine($"[{section.Key}]\n");
            foreach (var l in section)
            {
                l.Entry?.WriteDescription(w);
                w.WriteLine($"{l.Definition.Item2} = {l.Text}\n");
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        System.IO.File.WriteAllText(_path, w.ToString(), new UTF8Encoding(false));
    }

    internal static string ToText(object value) =>
        value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    private static object FromText(string text, Type type) =>
        type == typeof(string) ? text
        : type.IsEnum ? Enum.Parse(type, text, true)
        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}
