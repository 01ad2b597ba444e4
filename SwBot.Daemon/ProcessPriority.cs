using System.ComponentModel;
using System.Diagnostics;

namespace SwBot.Daemon;

/// <summary>
/// Keeps the daemon at the priority it was started with.
///
/// <para/>Windows starts a child at the <see cref="Process.PriorityClass"/> of a parent running below
/// normal, so a daemon started from such a process would serve its requests at that lower class. It
/// raises itself back to normal.
/// </summary>
public static class ProcessPriority
{
    /// <summary>
    /// The class the daemon was found at if it was raised from it, or null if nothing changed.
    /// </summary>
    public static ProcessPriorityClass? EnsureNormal()
    {
        // Other platforms return null and leave the priority untouched.
        if (!OperatingSystem.IsWindows())
            return null;

        try
        {
            // Disposing releases the process handle.
            using var process = Process.GetCurrentProcess();
            var found = process.PriorityClass;
            // Only Idle and BelowNormal are raised. AboveNormal, High and RealTime are left as
            // found.
            switch (found)
            {
                case ProcessPriorityClass.Idle:
                case ProcessPriorityClass.BelowNormal:
                    process.PriorityClass = ProcessPriorityClass.Normal;
                    return found;
            }
        }
        catch (Win32Exception)
        {
            // Not allowed to change it: the daemon stays where it was.
        }
        return null;
    }
}
