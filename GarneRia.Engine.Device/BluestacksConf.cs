/*
 * Reads and edits bluestacks.conf as plain text lines of the form key="value". Parse groups each
 * bst.instance.<name>.<setting> line by instance name, turns each group into a BluestacksInstance
 * through ToInstance, and sorts the result; the adb access flag is picked up along the way.
 * ValuesOf and AdbEnabledValues go the other way and produce key/value pairs, which SetValues
 * merges into the existing lines without changing any line it does not replace. Renderer codes map
 * to EmulatorRenderer through one shared table, used in both directions.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace GarneRia.Engine.Device;

/// <summary>
/// An emulator instance and its settings, as read from <c>bluestacks.conf</c>.
/// <para>
/// A configuration line is always <c>key="value"</c>. Instance settings live
/// under <c>bst.instance.&lt;name&gt;.</c> and the adb port under
/// <c>bst.instance.&lt;name&gt;.status.adb_port</c> or
/// <c>bst.instance.&lt;name&gt;.adb_port</c>.
/// </para>
/// </summary>
public sealed record BluestacksInstance(string Name, string DisplayName, int? AdbPort, EmulatorSettings Settings);

/// <summary>
/// What a <c>bluestacks.conf</c> holds: the instances and whether the engine
/// accepts ADB connections.
/// </summary>
public sealed record BluestacksConfContent(IReadOnlyList<BluestacksInstance> Instances, bool? AdbEnabled);

public static class BluestacksConf
{
    private const string InstancePrefix = "bst.instance.";
    private const string AdbAccessKey = "bst.enable_adb_access";
    private const string WidthKey = "fb_width";
    private const string HeightKey = "fb_height";
    private const string DpiKey = "dpi";
    private const string RamKey = "ram";
    private const string CpusKey = "cpus";
    private const string RendererKey = "graphics_renderer";

    /// <summary>
    /// The key may hold no '=' and no whitespace; the greedy value runs to the last quote, so
    /// quotes inside the value are kept, and trailing whitespace after it is allowed.
    /// </summary>
    private static readonly Regex KeyValue = new("^(?<key>[^=\\s]+)=\"(?<value>.*)\"\\s*$", RegexOptions.Compiled);
    /// <summary>
    /// The lazy base stops just before a trailing _digits suffix: "Pie64_2" gives base "Pie64" and
    /// number "2", while "Pie64" has no underscore suffix and is all base.
    /// </summary>
    private static readonly Regex NameAndNumber = new("^(?<base>.*?)(_(?<number>\\d+))?$", RegexOptions.Compiled);
    /// <summary>
    /// Lookup by code ignores case; RendererValue scans the same entries in reverse to turn an enum
    /// back into its code.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, EmulatorRenderer> Renderers =
        new Dictionary<string, EmulatorRenderer>(StringComparer.OrdinalIgnoreCase)
        {
            ["dx"] = EmulatorRenderer.DirectX,
            ["gl"] = EmulatorRenderer.OpenGL,
            ["vlcn"] = EmulatorRenderer.Vulkan,
        };

    public static IReadOnlyList<BluestacksInstance> ParseInstances(IEnumerable<string> lines) =>
        Parse(lines).Instances;

    public static BluestacksConfContent Parse(IEnumerable<string> lines)
    {
        // Settings per instance name, keyed by the part after the name; a repeated key keeps its
        // last value.
        var keys = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        bool? adbEnabled = null;

        foreach (var line in lines)
        {
            var match = KeyValue.Match(line);
            if (!match.Success)
                continue;

            var key = match.Groups["key"].Value;
            var value = match.Groups["value"].Value;

            if (key == AdbAccessKey)
            {
                // Any value other than exactly "1" counts as disabled; if the key appears more
                // than once, the last line wins, and null means it was absent.
                adbEnabled = value == "1";
                continue;
            }

            if (!key.StartsWith(InstancePrefix, StringComparison.Ordinal))
                continue;

            var rest = key[InstancePrefix.Length..];
            var dot = rest.IndexOf('.');
            // Skips keys with an empty instance name ("bst.instance..x") or nothing after the dot
            // ("bst.instance.Pie64.").
            if (dot <= 0 || dot == rest.Length - 1)
                continue;

            var name = rest[..dot];
            if (!keys.TryGetValue(name, out var settings))
                keys[name] = settings = new Dictionary<string, string>(StringComparer.Ordinal);
            // Only the first dot splits, so "bst.instance.Pie64.status.adb_port" stores
            // "status.adb_port" under "Pie64".
            settings[rest[(dot + 1)..]] = value;
        }

        // Sorting on the base name and then the numeric suffix orders Pie64, Pie64_2, Pie64_10,
        // where a plain ordinal sort would put _10 before _2; a name without a suffix counts as 0.
        var instances = keys
            .Select(pair => ToInstance(pair.Key, pair.Value))
            .OrderBy(instance => BaseOf(instance.Name), StringComparer.OrdinalIgnoreCase)
            .ThenBy(instance => NumberOf(instance.Name))
            .ToList();
        return new BluestacksConfContent(instances, adbEnabled);
    }

    /// <summary>
    /// The values that turn <paramref name="instanceName"/> into the settings.
    /// Settings left unset are left out and not written at all.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ValuesOf(string instanceName, EmulatorSettings settings)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        // Null settings add no key at all; numbers are written with the invariant culture so that
        // no locale formatting gets into the file.
        void Put(string key, int? value)
        {
            if (value is int number)
                values[InstanceKey(instanceName, key)] = number.ToString(CultureInfo.InvariantCulture);
        }

        Put(WidthKey, settings.Width);
        Put(HeightKey, settings.Height);
        Put(DpiKey, settings.Dpi);
        Put(RamKey, settings.RamMb);
        Put(CpusKey, settings.Cpus);

        if (settings.Renderer is { } renderer)
            values[InstanceKey(instanceName, RendererKey)] = RendererValue(renderer);

        return values;
    }

    /// <summary>
    /// The single <c>bst.enable_adb_access</c> value that lets adb talk to the
    /// engine.
    /// </summary>
    public static IReadOnlyDictionary<string, string> AdbEnabledValues() =>
        new Dictionary<string, string>(StringComparer.Ordinal) { [AdbAccessKey] = "1" };

    /// <summary>
    /// <paramref name="lines"/> with <paramref name="values"/> applied: every
    /// key already present is replaced in place, every key missing is inserted
    /// where it belongs alphabetically, every other line is kept as it was.
    /// </summary>
    public static List<string> SetValues(IReadOnlyList<string> lines, IReadOnlyDictionary<string, string> values)
    {
        var result = new List<string>(lines.Count + values.Count);
        // Kept in ordinal order, so the keys to insert can be emitted in sequence as the file is
        // walked.
        var remaining = new SortedDictionary<string, string>(values.ToDictionary(pair => pair.Key, pair => pair.Value), StringComparer.Ordinal);

        foreach (var line in lines)
        {
            var match = KeyValue.Match(line);
            if (!match.Success)
            {
                result.Add(line);
                continue;
            }

            var key = match.Groups["key"].Value;

            // Each new key that sorts before the current line's key is written ahead of it; with
            // a="1", c="3" and values b, d, the output is a, b, c, and d is added at the end. The
            // ToList copy is needed because the loop removes from the dictionary it enumerates.
            foreach (var added in remaining.Keys.TakeWhile(added => String.CompareOrdinal(added, key) < 0).ToList())
            {
                result.Add(Line(added, remaining[added]));
                remaining.Remove(added);
            }

            // Only the first occurrence of a key is replaced; it is then removed, so later
            // duplicates are kept unchanged.
            if (remaining.TryGetValue(key, out var value))
            {
                result.Add(Line(key, value));
                remaining.Remove(key);
            }
            else
            {
                result.Add(line);
            }
        }

        // Keys that sort after every key line in the file are appended, still in ordinal order.
        result.AddRange(remaining.Select(pair => Line(pair.Key, pair.Value)));
        return result;
    }

    private static string Line(string key, string value) => $"{key}=\"{value}\"";

    private static string InstanceKey(string instanceName, string key) => $"{InstancePrefix}{instanceName}.{key}";

    private static string RendererValue(EmulatorRenderer renderer)
    {
        foreach (var pair in Renderers)
            if (pair.Value == renderer)
                return pair.Key;
        throw new ArgumentOutOfRangeException(nameof(renderer), renderer, "BlueStacks has no such renderer.");
    }

    private static BluestacksInstance ToInstance(string name, IReadOnlyDictionary<string, string> values)
    {
        // A missing or whitespace-only display_name falls back to the instance name.
        var display = values.TryGetValue("display_name", out var configured) && !string.IsNullOrWhiteSpace(configured)
            ? configured
            : name;

        var settings = new EmulatorSettings(
            NumberOf(values, WidthKey),
            NumberOf(values, HeightKey),
            NumberOf(values, DpiKey),
            NumberOf(values, RamKey),
            NumberOf(values, CpusKey),
            values.TryGetValue(RendererKey, out var renderer)
                ? Renderers.TryGetValue(renderer, out var match) ? match : EmulatorRenderer.Other
                : null);

        // status.adb_port takes precedence, and adb_port is used only when the first is missing or
        // not a positive number.
        return new BluestacksInstance(name, display, NumberOf(values, "status.adb_port") ?? NumberOf(values, "adb_port"), settings);
    }

    /// <summary>
    /// Zero, negative or unparsable values are treated as unset.
    /// </summary>
    private static int? NumberOf(IReadOnlyDictionary<string, string> values, string key) =>
        values.TryGetValue(key, out var text) && int.TryParse(text, out var number) && number > 0 ? number : null;

    private static string BaseOf(string name) => NameAndNumber.Match(name).Groups["base"].Value;

    /// <summary>
    /// A suffix missing or too long to fit in an int gives 0, which sorts that name before its
    /// numbered siblings.
    /// </summary>
    private static int NumberOf(string name) =>
        NameAndNumber.Match(name).Groups["number"] is { Success: true } group && int.TryParse(group.Value, out var number) ? number : 0;
}
