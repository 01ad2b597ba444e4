namespace GarneRia.Engine.Device;

public static class AdbLocator
{
    /// <summary>
    /// Order: custom path, bundled copy, PATH, then an existing managed copy. If none of these
    /// exists, the bundled path is returned anyway.
    /// </summary>
    public static string Resolve(string customPath, string platformToolsFolder = null)
    {
        if (!string.IsNullOrEmpty(customPath))
        {
            return customPath;
        }

        string adbName = OperatingSystem.IsWindows() ? "adb.exe" : "adb";
        // A binary bundled next to the tool wins over anything on PATH.
        string bundled = Path.Combine(AppContext.BaseDirectory, "Adb", adbName);
        if (File.Exists(bundled))
        {
            return bundled;
        }

        // Only computed when a folder is given, and null when the current system has no package.
        string managed = platformToolsFolder == null
            ? null
            : PlatformToolsPackage.ForCurrentSystem()?.AdbPath(platformToolsFolder);
        string found = FindInPath(adbName);
        if (found == null)
        {
            // Without an existing managed copy, fall back to the bundled path.
            return managed != null && File.Exists(managed) ? managed : bundled;
        }

        return found;
    }

    /// <summary>
    /// The process-based adb backend needs a real file, not a PATH lookup, so walk
    /// PATH ourselves.
    /// </summary>
    private static string FindInPath(string fileName)
    {
        string path = Environment.GetEnvironmentVariable("PATH");
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        foreach (string directory in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            // PATH entries may be wrapped in quotes, which would break the combined path, so they
            // are stripped first.
            var candidate = Path.Combine(directory.Trim('"'), fileName);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        return null;
    }
}
