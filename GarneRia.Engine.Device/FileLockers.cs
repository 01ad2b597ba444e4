using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace GarneRia.Engine.Device;

/// <summary>
/// A process holding a file.
/// </summary>
/// <remarks>
/// The name belongs to a process that is still running at the moment it is looked up, so an entry can
/// describe a file that is no longer held.
/// </remarks>
/// <param name="ProcessId">Id of the process as seen by the Restart Manager. Ids are reused, so this on its own can match a different process afterwards.</param>
/// <param name="Name">Name of the process executable, or null when the process has already ended.</param>
/// <param name="ServiceName">Internal name of the service hosting the process, or null when the holder is not a service.</param>
public sealed record FileLocker(int ProcessId, string? Name, string? ServiceName)
{
    /// <inheritdoc />
    public override string ToString()
    {
        var who = Name ?? "a process that has ended";
        return string.IsNullOrEmpty(ServiceName)
            ? $"{who} (pid {ProcessId})"
            : $"{who} (pid {ProcessId}, service {ServiceName})";
    }
}

/// <summary>
/// Processes currently holding a file open.
/// </summary>
public static class FileLockers
{
    private const int ErrorSuccess = 0;
    private const int ErrorMoreData = 234;
    private const int SessionKeyLength = 32;
    private const int MaxAppNameLength = 255;
    private const int MaxServiceNameLength = 63;

    /// <summary>
    /// Processes holding <paramref name="path"/> open.
    /// </summary>
    /// <returns>
    /// Empty when nobody holds the file, when the system is not Windows or when the Restart Manager
    /// cannot be asked.
    /// </returns>
    public static IReadOnlyList<FileLocker> Find(string path)
    {
        if (!OperatingSystem.IsWindows())
            return Array.Empty<FileLocker>();

        try
        {
            return FindOnWindows(path);
        }
        catch (Exception)
        {
            // The Restart Manager is only a diagnostic.
            return Array.Empty<FileLocker>();
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RmProcessInfo
    {
        public RmUniqueProcess Process;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxAppNameLength + 1)]
        public string AppName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxServiceNameLength + 1)]
        public string ServiceShortName;

        public int ApplicationType;
        public uint AppStatus;
        public uint TerminalSessionId;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Restartable;
    }

    private struct RmUniqueProcess
    {
        public int ProcessId;
        public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint sessionHandle, int sessionFlags, StringBuilder sessionKey);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmEndSession(uint sessionHandle);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(
        uint sessionHandle,
        uint fileCount,
        string[] fileNames,
        uint applicationCount,
        RmUniqueProcess[]? applications,
        uint serviceCount,
        string[]? serviceNames);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmGetList(
        uint sessionHandle,
        out uint processInfoNeeded,
        ref uint processInfoCount,
        [In, Out] RmProcessInfo[]? affectedApps,
        ref uint rebootReasons);

    private static IReadOnlyList<FileLocker> FindOnWindows(string path)
    {
        if (RmStartSession(out var session, 0, new StringBuilder(SessionKeyLength + 1)) != ErrorSuccess)
            return Array.Empty<FileLocker>();

        try
        {
            if (RmRegisterResources(session, 1, [path], 0, null, 0, null) != ErrorSuccess)
                return Array.Empty<FileLocker>();

            var affected = Array.Empty<RmProcessInfo>();
            uint size = 0;
            int status;
            do
            {
                uint rebootReasons = 0;
                uint needed = 0;
                status = RmGetList(session, out needed, ref size, affected, ref rebootReasons);
                if (status == ErrorMoreData)
                {
                    affected = new RmProcessInfo[needed];
                    size = needed;
                }
            } while (status == ErrorMoreData);

            if (status != ErrorSuccess)
                return Array.Empty<FileLocker>();

            var lockers = new List<FileLocker>();
            for (var a = 0; a < size; a++)
                lockers.Add(Describe(affected[a]));
            return lockers;
        }
        finally
        {
            RmEndSession(session);
        }
    }

    private static FileLocker Describe(RmProcessInfo info)
    {
        var id = info.Process.ProcessId;
        string? name = string.IsNullOrEmpty(info.AppName) ? null : info.AppName;
        try
        {
            using var process = Process.GetProcessById(id);
            name = process.ProcessName;
        }
        catch (Exception)
        {
            // The process ended between the two calls.
        }

        return new FileLocker(
            id,
            name,
            string.IsNullOrEmpty(info.ServiceShortName) ? null : info.ServiceShortName);
    }
}
