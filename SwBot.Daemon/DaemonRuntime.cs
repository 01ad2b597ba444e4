using SwBot.Daemon.Contracts;
using SwBot.Core.Hosting;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// What the daemon knows about the user, shared with the API so the web UI can keep itself in sync.
/// It starts as <see cref="DaemonState.Starting"/>.
/// </summary>
public sealed class DaemonRuntime
{
    /// <summary>
    /// One lock covers state, message and host, so a reader never pairs a host with another state's
    /// message.
    /// </summary>
    private readonly object _lock = new();
    private DaemonState _state = DaemonState.Starting;
    private string? _message;
    private BotHost? _host;

    public DateTime StartedAtUtc { get; } = DateTime.UtcNow;

    public DaemonState State
    {
        get
        {
            lock (_lock) return _state;
        }
    }

    public BotHost? Host
    {
        get
        {
            lock (_lock) return _host;
        }
    }

    public void SetRunning(BotHost host)
    {
        lock (_lock)
        {
            _host = host;
            _state = DaemonState.Running;
            _message = null;
        }
    }

    /// <summary>
    /// Unlike SetSignedOut, this keeps any host: only the state and the message change.
    /// </summary>
    public void SetNeedsLogin(string message) => Set(DaemonState.NeedsLogin, message);

    /// <summary>
    /// Lets go of the account: back where a machine with no saved credentials is.
    /// </summary>
    public void SetSignedOut(string message)
    {
        lock (_lock)
        {
            // The host goes with the state, so Host reads null and sign-in and registration treat
            // the machine as having no account.
            _host = null;
            _state = DaemonState.NeedsLogin;
            _message = message;
        }
    }

    public void SetFailed(string message) => Set(DaemonState.Failed, message);

    private void Set(DaemonState state, string? message)
    {
        lock (_lock)
        {
            _state = state;
            _message = message;
        }
    }

    /// <summary>
    /// Is the user behind what the client is seeing a developer? A developer daemon always is;
    /// otherwise the license of the signed-in account decides.
    /// </summary>
    public bool IsDeveloper(bool developerDaemon)
    {
        // Also called from ToDto under this lock. Monitor locks are re-entrant, so that nested
        // lock does not block.
        lock (_lock) return developerDaemon || _host?.LastLicense?.IsDeveloper == true;
    }

    public DaemonDto ToDto(UpdateDto? update = null, bool developerDaemon = false)
    {
        lock (_lock) return new(SwBot.Core.Services.SwBotServices.Version.ToString(), _state, _message,
            _host?.User.Nickname, StartedAtUtc, ToLicenseDto(_host?.LastLicense), update, IsDeveloper(developerDaemon));
    }

    /// <summary>
    /// The license for the web UI, with its end as UTC: a local reading is converted, any other is
    /// taken as UTC already.
    /// </summary>
    private static LicenseDto? ToLicenseDto(CLicense? license)
    {
        if (license is null)
            return null;

        // An Unspecified value is relabelled, not converted: 10:00 Unspecified stays 10:00, now
        // read as UTC.
        var end = SwBot.Core.Licensing.InstanceLimit.EndUtc(license);

        return new(end, license.CountOfAvailableInstance, ToTrialStatus(license.Trial.State),
            license.Trial.TrialDays);
    }

    /// <summary>
    /// Any state not listed maps to Unknown rather than throwing.
    /// </summary>
    private static TrialStatus ToTrialStatus(TrialState state) => state switch
    {
        TrialState.Active => TrialStatus.Active,
        TrialState.Available => TrialStatus.Available,
        TrialState.Exhausted => TrialStatus.Used,
        TrialState.NeverEligible => TrialStatus.NeverEligible,
        _ => TrialStatus.Unknown
    };
}
