using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// One archive of Android Platform-Tools.
/// </summary>
/// <remarks>
/// Google serves one archive per operating system and one repository serves all of them.
/// </remarks>
public sealed class PlatformToolsPackage
{
    private const string Repository = "https://dl.google.com/android/repository/";

    /// <summary>
    /// The release that is downloaded.
    /// </summary>
    private const string CurrentVersion = "37.0.1";

    public PlatformToolsPackage(string version, Uri url, string sha1)
    {
        Version = version;
        Url = url;
        Sha1 = sha1;
    }

    /// <summary>Platform-Tools release, for example 37.0.1.</summary>
    public string Version { get; }

    /// <summary>Direct link to the archive.</summary>
    public Uri Url { get; }

    /// <summary>SHA-1 digest of the archive, Google publishes no other digest for it.</summary>
    public string Sha1 { get; }

    /// <summary>
    /// The archive for the operating system the program runs on, null for the systems Google does not publish one for.
    /// </summary>
    public static PlatformToolsPackage? ForCurrentSystem()
    {
        if (OperatingSystem.IsLinux())
            return new PlatformToolsPackage(
                CurrentVersion,
                new Uri($"{Repository}platform-tools_r{CurrentVersion}-linux.zip"),
                "477254aa5f903c15cf51001717bdf347fb6b53e0");
        if (OperatingSystem.IsMacOS())
            return new PlatformToolsPackage(
                CurrentVersion,
                new Uri($"{Repository}platform-tools_r{CurrentVersion}-darwin.zip"),
                "6ae73f4de6452dc57e62ec02b68eed92a4c21661");
        return null;
    }

    /// <summary>
    /// The folder one release is unpacked into, so adb and fastboot of different releases never share a folder.
    /// </summary>
    public string VersionFolder(string folder)
        => Path.Combine(folder, "r" + Version);

    public string AdbPath(string folder)
        => Path.Combine(VersionFolder(folder), "platform-tools", "adb");
}

/// <summary>
/// Downloads the Android Platform-Tools into a folder when adb is missing.
/// </summary>
public sealed class PlatformToolsInstaller
{
    private readonly string _folder;
    private readonly PlatformToolsPackage _package;
    private readonly HttpClient _http;

    public PlatformToolsInstaller(string folder, PlatformToolsPackage package, HttpClient? http = null)
    {
        _folder = folder;
        _package = package;
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
    }

    /// <summary>The adb the installer puts into the folder.</summary>
    public string AdbPath => _package.AdbPath(_folder);

    /// <summary>
    /// An installer for the operating system the program runs on, null when Google publishes no archive for it.
    /// </summary>
    public static PlatformToolsInstaller? ForCurrentSystem(string folder)
    {
        var package = PlatformToolsPackage.ForCurrentSystem();
        return package == null ? null : new PlatformToolsInstaller(folder, package);
    }

    /// <summary>
    /// Makes sure adb exists in the folder, downloading and unpacking the archive when it does not.
    /// </summary>
    /// <returns>The path adb can be started by.</returns>
    /// <exception cref="AdbException">When the archive cannot be downloaded or its digest does not match.</exception>
    public string Install()
    {
        if (File.Exists(AdbPath))
            return AdbPath;

        Directory.CreateDirectory(_folder);
        var archive = Path.Combine(_folder, "download-" + Guid.NewGuid().ToString("N") + ".zip");
        var stage = Path.Combine(_folder, "unpack-" + Guid.NewGuid().ToString("N"));
        try
        {
            Log.Trace($"Downloading adb (Android Platform-Tools) from {_package.Url}");
            Download(archive);

            // The archive unpacks into platform-tools\, adb is marked executable explicitly
            // so it can be started.
            ZipFile.ExtractToDirectory(archive, stage);
            MarkExecutable(Path.Combine(stage, "platform-tools", "adb"));

            // Another process may have put adb into the folder while the download was running.
            try
            {
                Directory.Move(stage, _package.VersionFolder(_folder));
            }
            catch (IOException) when (File.Exists(AdbPath))
            {
                // Finished by the other process.
            }
        }
        catch (Exception exception) when (
            exception is HttpRequestException
            or OperationCanceledException
            or IOException
            or InvalidDataException)
        {
            throw new AdbException(
                $"Could not download adb from {_package.Url}: {exception.Message}. " +
                "Install adb with the package manager of your system (on Ubuntu: sudo apt install adb) or set its path in the options.",
                null,
                exception);
        }
        finally
        {
            TryDelete(archive);
            TryDeleteFolder(stage);
        }

        return AdbPath;
    }

    private void Download(string path)
    {
        var response = _http.GetAsync(_package.Url, HttpCompletionOption.ResponseHeadersRead)
            .GetAwaiter().GetResult();
        using (response)
        {
            response.EnsureSuccessStatusCode();
            using var source = response.Content.ReadAsStream();
            using var file = File.Create(path);
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
            var buffer = new byte[80 * 1024];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                file.Write(buffer, 0, read);
                hash.AppendData(buffer, 0, read);
            }

            var digest = Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
            if (!string.Equals(digest, _package.Sha1, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"the archive has SHA-1 {digest}, expected {_package.Sha1}");
        }
    }

    private static void MarkExecutable(string path)
    {
        if (!OperatingSystem.IsWindows() && File.Exists(path))
            File.SetUnixFileMode(path,
                UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                UnixFileMode.GroupRead | UnixFileMode.GroupExecute |
                UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (IOException)
        {
        }
    }

    private static void TryDeleteFolder(string path)
    {
        try
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
        catch (IOException)
        {
        }
    }
}
