using SwBot.Core.Settings;

namespace SwBot.Daemon.Player;

/// <summary>
/// The profiles the player can see, read and written through CDeviceSettingsManager: there is one
/// file, and this class keeps no copy of its own.
/// </summary>
public sealed class DeviceProfiles : IProfiles
{
    /// <summary>
    /// Every member reaches CDeviceSettingsManager.Instance at the time of the call. Results are
    /// whatever the manager holds then, and nothing is cached here.
    /// </summary>
    public SettingsProfile Current(string serial) =>
        CDeviceSettingsManager.Instance.GetProfileForDevice(serial);

    public IReadOnlyList<SettingsProfile> Items() =>
        CDeviceSettingsManager.Instance.Profiles.Profiles();

    /// <summary>
    /// The result reports the outcome, and created comes back through the out parameter.
    /// </summary>
    public ProfileCreateResult Create(string name, Guid? copyFrom, out SettingsProfile created) =>
        CDeviceSettingsManager.Instance.Profiles.Create(name, copyFrom, out created);

    public ProfileRenameResult Rename(Guid id, string newName, out SettingsProfile renamed) =>
        CDeviceSettingsManager.Instance.Profiles.Rename(id, newName, out renamed);

    public ProfileDeleteResult Delete(Guid id) => CDeviceSettingsManager.Instance.Profiles.Delete(id);

    /// <summary>
    /// The assignment is made by the manager, and Current reads it back from there.
    /// </summary>
    public void Assign(string serial, Guid profileId) =>
        CDeviceSettingsManager.Instance.AssignProfile(serial, profileId);

    public IReadOnlyDictionary<Guid, string> Holders() => CDeviceSettingsManager.Instance.Profiles.Holders();

    /// <summary>
    /// Goes to the manager by device serial, as Assign does.
    /// </summary>
    public void Release(string serial) => CDeviceSettingsManager.Instance.Profiles.Release(serial);
}
