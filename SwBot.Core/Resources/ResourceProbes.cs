/*
 * Picks a memory probe for the running system and turns its figures into one sample. The Linux
 * probe reads /proc/meminfo and the Windows probe calls GlobalMemoryStatusEx. Both hand commit,
 * limit, free and total bytes to Build. Build lists every running process, sums each name's
 * memory, keeps the biggest name groups, and counts as system memory the commit that no process's
 * private bytes explain.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SwBot.Core.Resources;

/// <summary>
/// Takes a <see cref="ResourceSample"/> of this PC: on Linux from /proc/meminfo, on Windows from
/// GlobalMemoryStatusEx. Elsewhere there is no sample.
/// </summary>
public static class ResourceProbes
{
    /// <summary>
    /// How many name groups a sample keeps, taken from the top by commit.
    /// </summary>
    private const int Holders = 10;

    public static Func<ResourceSample?> ForCurrentPlatform() =>
        OperatingSystem.IsLinux() ? Linux : OperatingSystem.IsWindows() ? Windows : () => null;

    /// <summary>
    /// Committed_AS against CommitLimit; the values are in kB.
    /// </summary>
    private static ResourceSample? Linux()
    {
        // Each row splits at its first colon, and the first word of the value times 1024 gives
        // bytes: "MemTotal:  16384 kB" becomes 16777216.
        var info = File.ReadLines("/proc/meminfo").Select(line => line.Split(':', 2)).Where(parts => parts.Length == 2)
            .ToDictionary(parts => parts[0], parts => long.Parse(parts[1].Trim().Split(' ')[0]) * 1024);
        return Build(info["Committed_AS"], info["CommitLimit"], info["MemAvailable"], info["MemTotal"]);
    }

    private static ResourceSample? Windows()
    {
        // GlobalMemoryStatusEx needs Length set to the structure's size before the call.
        var status = new MemoryStatus { Length = (uint)Marshal.SizeOf<MemoryStatus>() };
        if (!GlobalMemoryStatusEx(ref status))
            return null;
        // The commit is the total page file less what is still available, and the total page file
        // serves as the limit.
        return Build((long)(status.TotalPageFile - status.AvailPageFile), (long)status.TotalPageFile,
            (long)status.AvailPhys, (long)status.TotalPhys);
    }

    private static ResourceSample Build(long commit, long limit, long free, long total)
    {
        var all = new List<(string Name, int Pid, long Commit, long Ram, int Handles)>();
        foreach (var process in Process.GetProcesses())
        {
            // Each Process object is disposed once its figures are copied out.
            using (process)
            {
                // A program that ends or hides itself while read is left out.
                try
                {
                    all.Add((process.ProcessName, process.Id, process.PrivateMemorySize64, process.WorkingSet64, process.HandleCount));
                }
                catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception or UnauthorizedAccessException or IOException)
                {
                }
            }
        }

        // Three processes of one name holding 100, 300 and 200 MB become one entry of 600 MB with
        // the Pid of the 300 MB one; IsOwn is true when the group holds this process or its name
        // starts with SwBot.
        var holders = all.GroupBy(process => process.Name)
            .Select(group => new ProcessUsage(group.Key, group.MaxBy(process => process.Commit).Pid,
                group.Sum(process => process.Commit), group.Sum(process => process.Ram), group.Sum(process => process.Handles),
                group.Any(process => process.Pid == Environment.ProcessId) || group.Key.StartsWith("SwBot", StringComparison.OrdinalIgnoreCase),
                group.Count()))
            .OrderByDescending(usage => usage.CommitBytes).Take(Holders).ToList();
        // System bytes subtract every process read, not only the kept holders, and never go below
        // zero.
        return new(DateTime.Now, commit, limit, free, total, Math.Max(0, commit - all.Sum(process => process.Commit)), holders);
    }

    /// <summary>
    /// Sequential layout keeps the fields in the order the native call writes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);
}
