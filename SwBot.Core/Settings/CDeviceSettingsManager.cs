using System.Text.Json;
using SwBot.Core.Paths;

namespace SwBot.Core.Settings;

/// <summary>
/// The settings profiles and the profile of each device, kept in one file under
/// <see cref="AppPaths.SettingsFolder"/>. The documents of a profile lie in its own folder
/// (<see cref="ProfileDocuments"/>), keyed by its id, so a rename moves nothing.
/// </summary>
public sealed class CDeviceSettingsManager
{
    private static readonly object InstanceGate = new();
    private static CDeviceSettingsManager? _instance;

    private readonly object _gate = new();
    private readonly Stored _stored;

    /// <summary>
    /// The manager of the folder <see cref="AppPaths.SettingsFolder"/> names now; when the folder
    /// is moved, the next call reads the file there.
    /// </summary>
    public static CDeviceSettingsManager Instance
    {
        get
        {
            lock (InstanceGate)
            {
                if (_instance?.Folder != AppPaths.SettingsFolder)
                    _instance = new CDeviceSettingsManager(AppPaths.SettingsFolder);
                return _instance;
            }
        }
    }

    public CDeviceSettingsManager(string folder)
    {
        Folder = folder;
        _stored = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath), ProfileDocuments.Json) ?? new Stored()
            : new Stored();
        Profiles = new SettingsProfiles(this);
    }

    public string Folder { get; }

    private string FilePath => Path.Combine(Folder, "profiles.json");

    public SettingsProfiles Profiles { get; }

    /// <summary>The profile the device works under, or null when it has none.</summary>
    public SettingsProfile? GetProfileForDevice(string serial)
    {
        lock (_gate)
            return _stored.Devices.TryGetValue(serial, out var id) ? _stored.Profiles.FirstOrDefault(p => p.Id == id) : null;
    }

    /// <summary>The device works under the profile from now on; the choice is saved.</summary>
    public void AssignProfile(string serial, Guid profileId)
    {
        lock (_gate)
        {
            _stored.Devices[serial] = profileId;
            Save();
        }
    }

    private void Save()
    {
        Directory.CreateDirectory(Folder);
        var temp = FilePath + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(_stored, ProfileDocuments.Json));
        File.Move(temp, FilePath, overwrite: true);
    }

    private sealed class Stored
    {
        public List<SettingsProfile> Profiles { get; set; } = [];

        /// <summary>Device serial → the id of its profile.</summary>
        public Dictionary<string, Guid> Devices { get; set; } = [];
    }

    /// <summary>The list of profiles of the manager.</summary>
    public sealed class SettingsProfiles
    {
        private readonly CDeviceSettingsManager _owner;

        internal SettingsProfiles(CDeviceSettingsManager owner) => _owner = owner;

        private List<SettingsProfile> List => _owner._stored.Profiles;

        public IReadOnlyList<SettingsProfile> Profiles()
        {
            lock (_owner._gate)
                return List.ToList();
        }

        /// <summary>
        /// A new profile, empty or with a copy of the documents of copyFrom. A blank name or one
        /// another profile has (in any case) is refused.
        /// </summary>
        public ProfileCreateResult Create(string name, Guid? copyFrom, out SettingsProfile created)
        {
            created = null!;
            lock (_owner._gate)
            {
                if (string.IsNullOrWhiteSpace(name)) return ProfileCreateResult.InvalidName;
                if (Taken(name, null)) return ProfileCreateResult.NameTaken;
                if (copyFrom is { } source && List.All(p => p.Id != source)) return ProfileCreateResult.SourceNotFound;
                var profile = new SettingsProfile(Guid.NewGuid(), name.Trim());
                try
                {
                    if (copyFrom is { } from && Directory.Exists(ProfileDocuments.FolderOf(from)))
                    {
                        var folder = Directory.CreateDirectory(ProfileDocuments.FolderOf(profile.Id)).FullName;
                        foreach (var file in Directory.EnumerateFiles(ProfileDocuments.FolderOf(from)))
                            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                    }
                    List.Add(profile);
                    _owner.Save();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    List.Remove(profile);
                    try { Directory.Delete(ProfileDocuments.FolderOf(profile.Id), true); } catch (IOException) { }
                    return ProfileCreateResult.Failed;
                }
                created = profile;
                return ProfileCreateResult.Ok;
            }
        }

        public ProfileRenameResult Rename(Guid id, string newName, out SettingsProfile renamed)
        {
            renamed = null!;
            lock (_owner._gate)
            {
                var index = List.FindIndex(p => p.Id == id);
                if (index < 0) return ProfileRenameResult.NotFound;
                if (string.IsNullOrWhiteSpace(newName)) return ProfileRenameResult.InvalidName;
                if (Taken(newName, id)) return ProfileRenameResult.NameTaken;
                List[index] = renamed = List[index] with { Name = newName.Trim() };
                _owner.Save();
                return ProfileRenameResult.Ok;
            }
        }

        /// <summary>The profile goes with its documents; the devices under it are left with none.</summary>
        public ProfileDeleteResult Delete(Guid id)
        {
            lock (_owner._gate)
            {
                if (List.RemoveAll(p => p.Id == id) == 0) return ProfileDeleteResult.NotFound;
                foreach (var serial in _owner._stored.Devices.Where(d => d.Value == id).Select(d => d.Key).ToList())
                    _owner._stored.Devices.Remove(serial);
                _owner.Save();
                if (Directory.Exists(ProfileDocuments.FolderOf(id)))
                    Directory.Delete(ProfileDocuments.FolderOf(id), true);
                return ProfileDeleteResult.Ok;
            }
        }

        /// <summary>The profile of that name, made empty when there is none.</summary>
        public SettingsProfile Ensure(string name)
        {
            lock (_owner._gate)
            {
                var found = List.FirstOrDefault(p => string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (found is not null) return found;
                found = new SettingsProfile(Guid.NewGuid(), name.Trim());
                List.Add(found);
                _owner.Save();
                return found;
            }
        }

        /// <summary>Each profile a device works under → the serial of that device.</summary>
        public IReadOnlyDictionary<Guid, string> Holders()
        {
            lock (_owner._gate)
            {
                var holders = new Dictionary<Guid, string>();
                foreach (var (serial, id) in _owner._stored.Devices) holders[id] = serial;
                return holders;
            }
        }

        public void Release(string serial)
        {
            lock (_owner._gate)
                if (_owner._stored.Devices.Remove(serial))
                    _owner.Save();
        }

        /// <summary>The documents of a profile: file name → text.</summary>
        public IReadOnlyDictionary<string, string> Documents(Guid profileId)
        {
            var folder = ProfileDocuments.FolderOf(profileId);
            return Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*.json").Order().ToDictionary(Path.GetFileName, File.ReadAllText)!
                : new Dictionary<string, string>();
        }

        private bool Taken(string name, Guid? except) =>
            List.Any(p => p.Id != except && string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
