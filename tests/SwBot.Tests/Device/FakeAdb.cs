namespace SwBot.Tests.Device;

/// <summary>
/// The tests that run the stand-in adb (stubs/adb/adb) join this collection: its state folder is an
/// environment variable of the whole test process, so they run one at a time.
/// </summary>
[CollectionDefinition(FakeAdb.Collection)]
public sealed class FakeAdbCollection;

/// <summary>
/// A fresh state folder of the stand-in adb with the given <c>adb devices</c> lines; screens go in
/// <see cref="Screens"/>.
/// </summary>
public sealed class FakeAdb : IDisposable
{
    public const string Collection = "FakeAdb";

    public static string RepoRoot { get; } = FindRoot();

    public static string AdbPath { get; } = Path.Combine(RepoRoot, "stubs", "adb", "adb");

    public string State { get; } = Directory.CreateTempSubdirectory("fake-adb").FullName;

    public string Screens => Path.Combine(State, "screens");

    public FakeAdb(params string[] devices)
    {
        Directory.CreateDirectory(Screens);
        File.WriteAllLines(Path.Combine(State, "devices"), devices);
        Environment.SetEnvironmentVariable("FAKE_ADB_STATE", State);
        Environment.SetEnvironmentVariable("FAKE_ADB_SCREENS", Screens);
    }

    /// <summary>Every command the stand-in got, as "serial args".</summary>
    public string[] Commands() => File.ReadAllLines(Path.Combine(State, "commands.log"));

    /// <summary>A copy of the stand-in BlueStacks install (stubs/bluestacks), free to be rewritten.</summary>
    public string CopyBluestacks()
    {
        var folder = Directory.CreateDirectory(Path.Combine(State, "bluestacks")).FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "bluestacks")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        return folder;
    }

    public void Dispose() => Directory.Delete(State, true);

    private static string FindRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "SwBot.sln")))
            folder = folder.Parent ?? throw new DirectoryNotFoundException("SwBot.sln is above no test folder.");
        return folder.FullName;
    }
}
