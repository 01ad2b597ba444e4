/*
 * Checks the profile store behind CDeviceSettingsManager.Instance, with AppPaths.SettingsFolder
 * pointed at a fresh temp folder for each test. The tests cover name checks, copying of profile
 * documents, renames, what deleting an assigned profile does, and assignments read back by a new
 * manager on the same folder. The collection defined here turns off parallel runs for every test
 * that moves AppPaths.
 */
using SwBot.Core.Paths;
using SwBot.Core.Settings;

namespace SwBot.Tests.Farm;

/// <summary>Tests that move AppPaths run one at a time.</summary>
[CollectionDefinition("AppPaths", DisableParallelization = true)]
public sealed class AppPathsCollection;

[Collection("AppPaths")]
public sealed class ProfileTests : IDisposable
{
    /// <summary>
    /// A unique folder name for each test. It is not created here, so Dispose deletes it only if it
    /// exists.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "swbot-profiles-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Set before the test touches CDeviceSettingsManager.Instance.
    /// </summary>
    public ProfileTests() => AppPaths.SettingsFolder = _folder;

    public void Dispose()
    {
        AppPaths.SettingsFolder = null!;
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    [Fact]
    public void NamesAreCheckedAndACopyTakesTheDocuments()
    {
        var profiles = CDeviceSettingsManager.Instance.Profiles;
        Assert.Equal(ProfileCreateResult.Ok, profiles.Create("Main", null, out var main));
        // A non-default GameDayMode is saved, so the copy can be seen to carry it.
        ProfileDocuments.Save(main.Id, CMainSettings.DocumentName, new CMainSettings { GameDayMode = GameDayMode.ServerTime });

        // " main " clashes with "Main", so names are trimmed and compared without regard to case.
        Assert.Equal(ProfileCreateResult.NameTaken, profiles.Create(" main ", null, out _));
        Assert.Equal(ProfileCreateResult.InvalidName, profiles.Create("  ", null, out _));
        Assert.Equal(ProfileCreateResult.SourceNotFound, profiles.Create("Other", Guid.NewGuid(), out _));

        // Copying duplicates the source's documents; the two profiles then list the same document
        // names.
        Assert.Equal(ProfileCreateResult.Ok, profiles.Create("Copy", main.Id, out var copy));
        Assert.Equal(GameDayMode.ServerTime, ProfileDocuments.Load<CMainSettings>(copy.Id, CMainSettings.DocumentName)!.GameDayMode);
        Assert.Equal(profiles.Documents(main.Id), profiles.Documents(copy.Id));

        Assert.Equal(ProfileRenameResult.NameTaken, profiles.Rename(copy.Id, "MAIN", out _));
        // "Copy" may become "copy", its own name in another case, while "MAIN" clashes with the
        // other profile.
        Assert.Equal(ProfileRenameResult.Ok, profiles.Rename(copy.Id, "copy", out var renamed));
        Assert.Equal(ProfileRenameResult.NotFound, profiles.Rename(Guid.NewGuid(), "x", out _));
        Assert.Equal(copy.Id, renamed.Id);
        // Profiles are listed in creation order, with the new name kept.
        Assert.Equal(["Main", "copy"], profiles.Profiles().Select(p => p.Name));
    }

    [Fact]
    public void DeletingAProfileInUseLeavesItsDeviceWithoutOne()
    {
        var manager = CDeviceSettingsManager.Instance;
        var used = manager.Profiles.Ensure("Used");
        var other = manager.Profiles.Ensure("Other");
        ProfileDocuments.Save(used.Id, "main", new CMainSettings());
        manager.AssignProfile("emulator-5554", used.Id);
        manager.AssignProfile("emulator-5556", other.Id);

        // The deleted profile was assigned to emulator-5554. Afterwards that device has no
        // profile, the profile's folder is gone, a second delete gives NotFound, and only the
        // other assignment remains.
        Assert.Equal(ProfileDeleteResult.Ok, manager.Profiles.Delete(used.Id));

        Assert.Null(manager.GetProfileForDevice("emulator-5554"));
        Assert.False(Directory.Exists(ProfileDocuments.FolderOf(used.Id)));
        Assert.Equal(ProfileDeleteResult.NotFound, manager.Profiles.Delete(used.Id));
        Assert.Equal(new Dictionary<Guid, string> { [other.Id] = "emulator-5556" }, manager.Profiles.Holders());
    }

    [Fact]
    public void AssignmentsAreKeptAcrossAReload()
    {
        var manager = CDeviceSettingsManager.Instance;
        var profile = manager.Profiles.Ensure("Farm");
        manager.AssignProfile("emulator-5554", profile.Id);
        manager.AssignProfile("emulator-5556", profile.Id);
        manager.Profiles.Release("emulator-5556");

        // A second manager on the same folder reads the assignments back; the released device has
        // none.
        var reloaded = new CDeviceSettingsManager(_folder);

        Assert.Equal(profile, reloaded.GetProfileForDevice("emulator-5554"));
        Assert.Null(reloaded.GetProfileForDevice("emulator-5556"));
        // Ensure finds the existing "Farm" even when asked for "farm".
        Assert.Equal(profile.Id, reloaded.Profiles.Ensure("farm").Id);
    }
}
