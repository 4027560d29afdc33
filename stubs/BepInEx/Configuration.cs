// Stand-in for BepInEx's configuration: a cfg file of [Section] blocks with "## " description
// lines and "Key = value" lines. Bind returns the entry bound under a section and key, or a new
// one holding the file's value (clamped to its range) or its default, and saves. Values read from
// the file whose entries are not bound yet are kept and written back.
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = [];
    private readonly Dictionary<ConfigDefinition, string> _unbound = [];

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        if (!File.Exists(configPath))
        {
            return;
        }

        var section = "";
        foreach (var raw in File.ReadAllLines(configPath))
        {
            var line = raw.Trim();
            var split = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
            }
            else if (!line.StartsWith('#') && split > 0)
            {
                _unbound[new(section, line[..split].Trim())] = line[(split + 1)..].Trim();
            }
        }
    }

    public string ConfigFilePath { get; }

    public event EventHandler<SettingChangedEventArgs>? SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        ConfigDefinition definition = new(section, key);
        if (_entries.TryGetValue(definition, out var bound))
        {
            return (ConfigEntry<T>)bound;
        }

        ConfigEntry<T> entry = new(this, definition, defaultValue, configDescription);
        if (_unbound.Remove(definition, out var text))
        {
            try
            {
                // An unreadable value silently keeps the default here, and only FormatException is
                // caught. BepInEx catches any parse failure and logs a warning.
                entry.SetSilently((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                // An unreadable value leaves the default in place.
            }
        }

        _entries[definition] = entry;
        Save();
        return entry;
    }

    public void Save()
    {
        var text = new StringBuilder();
        var sections = _entries.Keys.Concat(_unbound.Keys).Select(definition => definition.Section).Distinct().OrderBy(name => name, StringComparer.Ordinal);
        foreach (var section in sections)
        {
            text.Append('[').Append(section).AppendLine("]");
            foreach (var entry in _entries.Values.Where(entry => entry.Definition.Section == section))
            {
                text.AppendLine();
                foreach (var line in entry.Description.Description.Split('\n'))
                {
                    text.Append("## ").AppendLine(line);
                }

                // This stub writes no "# Setting type:" line before the default value and no
                // header naming the plug-in, both of which BepInEx writes.
                text.Append("# Default value: ").AppendLine(ConfigEntryBase.Write(entry.DefaultValue));
                if (entry.Description.AcceptableValues is { } range)
                {
                    text.Append("# Acceptable value range: ").AppendLine(range.Describe());
                }

                text.Append(entry.Definition.Key).Append(" = ").AppendLine(ConfigEntryBase.Write(entry.BoxedValue));
            }

            foreach (var (definition, value) in _unbound.Where(pair => pair.Key.Section == section))
            {
                text.AppendLine().Append(definition.Key).Append(" = ").AppendLine(value);
            }

            text.AppendLine();
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath))!);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnSettingChanged(ConfigEntryBase entry)
    {
        Save();
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }
}

public sealed record ConfigDefinition(string Section, string Key);

public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
{
    public ConfigEntryBase ChangedSetting { get; } = changedSetting;
}

public sealed class ConfigDescription
{
    /// <summary>
    /// This stub drops the tags, while BepInEx keeps them in a Tags property.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }

    public AcceptableValueBase? AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);

    public abstract string Describe();
}

/// <summary>
/// No check that the minimum is not above the maximum; BepInEx throws an ArgumentException in that
/// case.
/// </summary>
public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;

    public override string Describe() => $"From {ConfigEntryBase.Write(minValue)} to {ConfigEntryBase.Write(maxValue)}";
}

public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, object defaultValue, ConfigDescription description)
{
    public ConfigFile ConfigFile { get; } = configFile;

    public ConfigDefinition Definition { get; } = definition;

    public ConfigDescription Description { get; } = description;

    public object DefaultValue { get; } = defaultValue;

    public abstract object BoxedValue { get; }

    internal static string Write(object value) => value switch
    {
        bool flag => flag ? "true" : "false",
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };
}

public sealed class ConfigEntry<T>(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
    : ConfigEntryBase(configFile, definition, defaultValue!, description)
{
    private T _value = defaultValue;

    public T Value
    {
        get => _value;
        set
        {
            if (SetSilently(value))
            {
                ConfigFile.OnSettingChanged(this);
            }
        }
    }

    public override object BoxedValue => _value!;

    // Clamps to the range and reports whether the value changed.
    internal bool SetSilently(T value)
    {
        var clamped = Description.AcceptableValues is { } range ? (T)range.Clamp(value!) : value;
        if (EqualityComparer<T>.Default.Equals(clamped, _value))
        {
            return false;
        }

        _value = clamped;
        return true;
    }
}
