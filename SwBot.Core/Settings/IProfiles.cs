namespace SwBot.Core.Settings;

/// <summary>
/// The settings profiles and which device works under which of them.
/// </summary>
public interface IProfiles
{
    /// <summary>The profile the device works under, or null when it has none.</summary>
    SettingsProfile? Current(string serial);

    IReadOnlyList<SettingsProfile> Items();

    ProfileCreateResult Create(string name, Guid? copyFrom, out SettingsProfile created);

    ProfileRenameResult Rename(Guid id, string newName, out SettingsProfile renamed);

    ProfileDeleteResult Delete(Guid id);

    void Assign(string serial, Guid profileId);

    /// <summary>Each profile a device works under, with the serial of that device.</summary>
    IReadOnlyDictionary<Guid, string> Holders();

    /// <summary>The device no longer works under any profile.</summary>
    void Release(string serial);
}

/// <summary>A named set of settings a device works under.</summary>
public sealed record SettingsProfile(Guid Id, string Name);

public enum ProfileCreateResult { Ok, InvalidName, NameTaken, SourceNotFound, Failed }

public enum ProfileRenameResult { Ok, InvalidName, NotFound, NameTaken }

public enum ProfileDeleteResult { Ok, NotFound }
