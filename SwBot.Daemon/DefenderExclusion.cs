using System.Diagnostics;

namespace SwBot.Daemon;

public enum DefenderExclusionStatus
{
    Added,

    /// <summary>The user did not give administrator rights.</summary>
    Declined,
    Failed,
}

public sealed record DefenderExclusionResult(DefenderExclusionStatus Status, string? Error = null);

/// <summary>Keeps Windows Defender from scanning a folder of the bot.</summary>
public interface IDefenderExclusion
{
    bool IsSupported { get; }

    Task<DefenderExclusionResult> AddAsync(string folder, CancellationToken cancellationToken);
}

/// <summary>
/// Adds the exclusion through PowerShell's Add-MpPreference, run elevated: Windows asks the user for
/// administrator rights. Only Windows has Defender.
/// </summary>
public sealed class DefenderExclusion : IDefenderExclusion
{
    /// <summary>Windows' code for an elevation the user cancelled.</summary>
    private const int Cancelled = 1223;

    public bool IsSupported => OperatingSystem.IsWindows();

    public async Task<DefenderExclusionResult> AddAsync(string folder, CancellationToken cancellationToken)
    {
        if (!IsSupported)
            return new(DefenderExclusionStatus.Failed, "There is no Windows Defender on this system.");

        var start = new ProcessStartInfo("powershell.exe",
            $"-NoProfile -NonInteractive -Command \"Add-MpPreference -ExclusionPath '{folder.Replace("'", "''")}'\"")
        {
            UseShellExecute = true,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        try
        {
            using var process = Process.Start(start)!;
            await process.WaitForExitAsync(cancellationToken);
            return process.ExitCode == 0
                ? new(DefenderExclusionStatus.Added)
                : new(DefenderExclusionStatus.Failed, $"PowerShell ended with the code {process.ExitCode}.");
        }
        catch (System.ComponentModel.Win32Exception error) when (error.NativeErrorCode == Cancelled)
        {
            return new(DefenderExclusionStatus.Declined);
        }
        catch (System.ComponentModel.Win32Exception error)
        {
            return new(DefenderExclusionStatus.Failed, error.Message);
        }
    }
}
