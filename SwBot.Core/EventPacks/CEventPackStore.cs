using System.Text.RegularExpressions;
using GarneRia.Common;
using OpenCvSharp;
using SwBot.Core.Paths;

namespace SwBot.Core.EventPacks;

/// <summary>
/// The event packs on disk: one folder per pack, <c>{id}/pack.json</c> with its pictures in
/// <c>{id}/samples</c>, under "server" for the packs the feed brings and "local" for the ones made
/// here. Server packs are only written by the sync; local ones by a person. The news is the list of
/// server packs received and not seen yet.
/// </summary>
public sealed class CEventPackStore(string? folder = null)
{
    private static readonly Regex IdPattern = new("^[A-Za-z0-9_-]{1,64}$", RegexOptions.Compiled);
    private static readonly Regex SamplePattern = new(@"^[A-Za-z0-9_-]{1,64}\.png$", RegexOptions.Compiled);
    private readonly object _gate = new();

    /// <summary>The store under the local application folder.</summary>
    public static CEventPackStore Default { get; } = new();

    /// <summary>The root of the store: the one given, or EventPacks in the local application folder.</summary>
    public string Folder => folder ?? Path.Combine(AppPaths.LocalApplicationFolder, "EventPacks");

    private string ServerFolder => Path.Combine(Folder, "server");
    private string LocalFolder => Path.Combine(Folder, "local");
    private string NewsFile => Path.Combine(Folder, "news.json");

    /// <summary>Decodes a picture (PNG, JPEG, BMP...) and gives it back as PNG; throws EventPackException when it is none.</summary>
    public static byte[] NormalizeSample(byte[] image)
    {
        using var mat = image.Length == 0 ? new Mat() : Cv2.ImDecode(image, ImreadModes.Color);
        if (mat.Empty()) throw new EventPackException("The sample is not a picture.");
        return mat.ImEncode(".png");
    }

    public bool IsFromServer(string id) => IsId(id) && Directory.Exists(Path.Combine(ServerFolder, id));

    /// <summary>Every pack, server and local, by name.</summary>
    public IReadOnlyList<CEventPack> List()
    {
        lock (_gate)
        {
            return new[] { ServerFolder, LocalFolder }.Where(Directory.Exists)
                .SelectMany(Directory.EnumerateDirectories)
                .Select(dir => Read(dir)).OfType<CEventPack>()
                .DistinctBy(pack => pack.Id)
                .OrderBy(pack => pack.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }

    /// <summary>The pack, the server one first; null when there is none.</summary>
    public CEventPack? Get(string id)
    {
        if (!IsId(id)) return null;
        lock (_gate) return Read(Path.Combine(ServerFolder, id)) ?? Read(Path.Combine(LocalFolder, id));
    }

    /// <summary>
    /// Saves a local pack, a new one when its id is empty (it gets one). Throws EventPackException
    /// for a server pack, a bad id, no name or days in the wrong order.
    /// </summary>
    public CEventPack SaveLocal(CEventPack pack)
    {
        if (string.IsNullOrEmpty(pack.Id)) pack.Id = Guid.NewGuid().ToString("N");
        Check(pack);
        lock (_gate)
        {
            if (IsFromServer(pack.Id)) throw new EventPackException($"'{pack.Id}' comes from the server and can not be changed here.");
            Write(Path.Combine(LocalFolder, pack.Id), pack);
        }
        return pack;
    }

    /// <summary>Deletes a local pack with its samples; false when there is none. Throws EventPackException for a server pack.</summary>
    public bool DeleteLocal(string id)
    {
        if (IsFromServer(id)) throw new EventPackException($"'{id}' comes from the server and can not be deleted here.");
        var dir = IsId(id) ? Path.Combine(LocalFolder, id) : null;
        lock (_gate)
        {
            if (dir is null || !Directory.Exists(dir)) return false;
            Directory.Delete(dir, true);
        }
        return true;
    }

    /// <summary>The sample files of a pack, by name; null when there is no such pack.</summary>
    public IReadOnlyList<string>? Samples(string id)
    {
        var dir = PackFolder(id);
        if (dir is null) return null;
        var samples = Path.Combine(dir, "samples");
        return Directory.Exists(samples)
            ? Directory.EnumerateFiles(samples, "*.png").Select(Path.GetFileName).OfType<string>().Order(StringComparer.Ordinal).ToList()
            : [];
    }

    /// <summary>The path of a sample of a pack; null when the pack or the file is not there.</summary>
    public string? SamplePath(string id, string file)
    {
        var dir = PackFolder(id);
        if (dir is null || !SamplePattern.IsMatch(file)) return null;
        var path = Path.Combine(dir, "samples", file);
        return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Writes a sample of a local pack (as PNG). Throws EventPackException for a server pack, a
    /// name other than letters, digits, '_' or '-' with ".png", or bytes that are no picture; false when there is no such pack.
    /// </summary>
    public bool SaveSample(string id, string file, byte[] image)
    {
        if (IsFromServer(id)) throw new EventPackException($"'{id}' comes from the server and can not be changed here.");
        if (!SamplePattern.IsMatch(file)) throw new EventPackException("A sample is named with letters, digits, '_' or '-' and ends in .png.");
        var png = NormalizeSample(image);
        var dir = PackFolder(id);
        if (dir is null) return false;
        Directory.CreateDirectory(Path.Combine(dir, "samples"));
        File.WriteAllBytes(Path.Combine(dir, "samples", file), png);
        return true;
    }

    /// <summary>Deletes a sample of a local pack; false when it is not there. Throws EventPackException for a server pack.</summary>
    public bool DeleteSample(string id, string file)
    {
        if (IsFromServer(id)) throw new EventPackException($"'{id}' comes from the server and can not be changed here.");
        var path = SamplePath(id, file);
        if (path is null) return false;
        File.Delete(path);
        return true;
    }

    /// <summary>The number of rewards the given packs promise on a day: those valid that day, each reward once.</summary>
    public int RewardsOn(IEnumerable<string> ids, DateTime day) =>
        ids.Distinct().Select(Get).OfType<CEventPack>().Where(pack => pack.IsValidOn(day)).Sum(pack => pack.Rewards.Count);

    /// <summary>The ids of the server packs kept here.</summary>
    public IReadOnlyList<string> ServerIds() =>
        Directory.Exists(ServerFolder) ? Directory.EnumerateDirectories(ServerFolder).Select(Path.GetFileName).OfType<string>().ToList() : [];

    /// <summary>Writes a pack from the server with its sample pictures, in place of the one kept before.</summary>
    public void SaveServer(CEventPack pack, IReadOnlyDictionary<string, byte[]> samples)
    {
        Check(pack);
        if (samples.Keys.FirstOrDefault(file => !SamplePattern.IsMatch(file)) is { } bad)
            throw new EventPackException($"'{bad}' is not a sample name.");
        var dir = Path.Combine(ServerFolder, pack.Id);
        lock (_gate)
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Write(dir, pack);
            Directory.CreateDirectory(Path.Combine(dir, "samples"));
            foreach (var (file, png) in samples) File.WriteAllBytes(Path.Combine(dir, "samples", file), png);
        }
    }

    /// <summary>Deletes a server pack and its news.</summary>
    public void DeleteServer(string id)
    {
        if (!IsId(id)) return;
        lock (_gate)
        {
            var dir = Path.Combine(ServerFolder, id);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            WriteNews(ReadNews().Where(news => news != id));
        }
    }

    /// <summary>The server packs received and not seen yet, oldest first.</summary>
    public IReadOnlyList<CEventPack> News()
    {
        lock (_gate) return ReadNews().Select(Get).OfType<CEventPack>().ToList();
    }

    public void AddNews(string id)
    {
        lock (_gate) WriteNews(ReadNews().Where(news => news != id).Append(id));
    }

    /// <summary>Marks every news as seen.</summary>
    public void ClearNews()
    {
        lock (_gate) WriteNews([]);
    }

    private static bool IsId(string? id) => id is not null && IdPattern.IsMatch(id);

    private static void Check(CEventPack pack)
    {
        if (!IsId(pack.Id)) throw new EventPackException("The id is letters, digits, '_' or '-' (64 at most).");
        if (string.IsNullOrWhiteSpace(pack.Name)) throw new EventPackException("The pack has no name.");
        if (pack.ValidFrom > pack.ValidTo) throw new EventPackException("The first day is after the last day.");
        if (pack.OpenWaitMs < 0) throw new EventPackException("The wait after opening is not negative.");
    }

    private string? PackFolder(string id)
    {
        if (!IsId(id)) return null;
        return new[] { ServerFolder, LocalFolder }.Select(root => Path.Combine(root, id))
            .FirstOrDefault(dir => File.Exists(Path.Combine(dir, "pack.json")));
    }

    private static CEventPack? Read(string dir)
    {
        var file = Path.Combine(dir, "pack.json");
        if (!File.Exists(file)) return null;
        var pack = CJsonHelper.Deserialize<CEventPack>(File.ReadAllText(file));
        if (pack is not null) pack.Id = Path.GetFileName(dir);
        return pack;
    }

    private static void Write(string dir, CEventPack pack)
    {
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, "pack.json");
        File.WriteAllText(file + ".tmp", CJsonHelper.Serialize(pack));
        File.Move(file + ".tmp", file, overwrite: true);
    }

    private List<string> ReadNews() =>
        File.Exists(NewsFile) ? CJsonHelper.Deserialize<List<string>>(File.ReadAllText(NewsFile)) ?? [] : [];

    private void WriteNews(IEnumerable<string> ids)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(NewsFile, CJsonHelper.Serialize(ids.ToList()));
    }
}
