using GarneRia.Engine.Device;
using Microsoft.Extensions.Logging;
using SwBot.Core.Actions;
using SwBot.Core.Hosting;
using SwBot.Core.Remoting;
using SwBot.Model;

namespace SwBot.Daemon;

/// Starting and stopping the <see cref="BotHost"/> a client owns while it is connected.
/// This is where the daemon moves outside its own folder for the first time: a client names
/// an account, and the account decides the folder.
public sealed class BotHostStarter : IHostStarter
{
    /// How long <see cref="Stop"/> waits for the farms to reach <see cref="ETaskStatus.Stopped"/>
    /// before disposing anyway. The farms check their flags between actions, never inside one,
    /// so without the bound a client that stops a slow action would wedge the daemon's request
    /// thread on it.
    private static readonly TimeSpan FarmStopTimeout = TimeSpan.FromSeconds(60);

    private readonly ILogger<BotHostStarter> _logger;
    private readonly IEmulatorInstances _emulators;

    /// <param name="emulators">The daemon's emulator instances, which name the devices they run.</param>
    public BotHostStarter(ILogger<BotHostStarter> logger, IEmulatorInstances emulators)
    {
        _logger = logger;
        _emulators = emulators;
    }

    /// <summary>
    /// The caller owns the returned host and hands it back to Stop, which disposes it.
    /// </summary>
    public BotHost Start(CUser user)
    {
        // No synchronization context: the daemon has no thread that reads a queue,
        // so completions posted to one would never run.
        var host = new BotHost(user, null, _emulators);

        // The host has no logger of its own, so the daemon has to hear about it.
        host.Enforcer.FarmsStopped += (_, count) =>
            _logger.LogWarning("Farm stopped on {Count} instance(s) due to license limitation.", count);

        host.Start();

        // `Start` opened the folder and started the logging window that carries every line
        // the engine writes from now on.
        _logger.LogInformation("Logged in as {Account}. Looking for devices...", user.Nickname);

        // After `Start`, because BotStorage marks the folder in use when `Start` opens it.
        foreach (var device in host.Devices.Start())
            _logger.LogInformation("  {Device}", device);

        return host;
    }

    /// <summary>
    /// Blocks the calling thread for up to FarmStopTimeout while the farms wind down.
    /// </summary>
    public void Stop(BotHost host)
    {
        // `Stop` signals every farm; this waits for them to finish.
        var farms = host.Instances.Select(instance => instance.FarmController).ToList();
        // Every farm is signalled before any is waited on, so they wind down together rather than
        // one after another.
        foreach (var farm in farms)
            farm.Stop();

        // `Stopped` is final; the status the farm showed the user.
        if (!SpinWait.SpinUntil(() => farms.All(farm => farm.Status == ETaskStatus.Stopped), FarmStopTimeout))
            _logger.LogWarning("The farms did not stop in {Seconds} seconds, going on anyway.", FarmStopTimeout.TotalSeconds);

        // Reached whether or not every farm reported Stopped; the timeout only bounds how long
        // Stop blocks.
        host.Dispose();

        // The server hears that the bot of the account stopped here; an error of its own does not stop the shutdown.
        try
        {
            RemotingCore.User.CloseInstance(host.User);
        }
        catch (Exception error)
        {
            _logger.LogWarning(error, "The server was not told that the bot of {Account} stopped.", host.User.Nickname);
        }
    }
}
