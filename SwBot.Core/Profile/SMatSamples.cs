using System.Collections.Concurrent;
using System.Reflection;
using GarneRia.Engine.Vision;
using SwBot.Core.Paths;

namespace SwBot.Core.Profile;

/// <summary>The samples of <see cref="Enums.MatSamples"/>, each loaded once from the image cache.</summary>
public static class SMatSamples
{
    private static readonly ConcurrentDictionary<Enums.MatSamples, MatSample> Loaded = new();

    /// <summary>The members that have a <see cref="SampleFileAttribute"/>.</summary>
    public static IReadOnlyList<Enums.MatSamples> GetKeys() =>
        Enum.GetValues<Enums.MatSamples>().Where(key => FileOf(key) is not null).ToList();

    /// <summary>The sample of a member; KeyNotFoundException when it has no <see cref="SampleFileAttribute"/>.</summary>
    public static MatSample Get(Enums.MatSamples key) => Loaded.GetOrAdd(key, k =>
    {
        var file = FileOf(k) ?? throw new KeyNotFoundException($"{k} has no [SampleFile].");
        return new MatSample(Path.Combine(AppPaths.ImageCache, file.File), file.Threshold, file.Area);
    });

    private static SampleFileAttribute? FileOf(Enums.MatSamples key) =>
        typeof(Enums.MatSamples).GetField(key.ToString())?.GetCustomAttribute<SampleFileAttribute>();
}
