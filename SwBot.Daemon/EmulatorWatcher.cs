/*
 * Keeps the bot's devices in step with the emulators listed by IEmulatorInstances, and carries out
 * console commands on those emulators. A background worker calls CheckAsync every five seconds.
 * Each pass lists the emulators, opens the device of a running one on a separate task, and marks
 * the device of one that went down as closed, stopping its running farm. The start, stop, settings
 * and adb commands take the same one-slot semaphore as a pass, so a pass and a command never
 * overlap, and each runs its blocking work on the thread pool. Closures made by a command are
 * marked as done by hand, so the next pass does not report them.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using GarneRia.Engine.Device;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SwBot.Core.Actions;
using SwBot.Core.Hosting;
using SwBot.Core.Properties;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Watches the emulators. When one starts, the device its adb shows is opened as a device of the bot;
/// when one closes by itself, a running farm of that bot is stopped with a warning. It also starts,
/// stops and sets up an emulator and turns on its adb, one command at a time.
/// </summary>
public sealed class EmulatorWatcher
{
    /// <summary>
    /// Title under which the warning of an emulator that closed by itself is shown, together with
    /// the stopped farm.
    /// </summary>
    private const string LogTitle = "Emulator";

    /// <summary>
    /// How long a command waits for the farm of an emulator to stop before it gives up.
    /// </summary>
    internal static TimeSpan FarmStopTimeout { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The least time between two starts of emulators.
    /// </summary>
    internal static readonly TimeSpan StartInterval = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The window in which a running emulator whose device is not open is attached again, and
    /// how often, not on every lap of the watch.
    /// </summary>
    internal static readonly TimeSpan RetryWindow = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Example: a device still not connected after an attach is tried again 15 s later, and these
    /// retries end once the emulator has been seen running for more than three minutes; see
    /// NeedsAttach.
    /// </summary>
    internal static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(15);

    private readonly IEmulatorInstances _emulators;
    private readonly DaemonRuntime _runtime;
    private readonly IBots _bots;
    private readonly IProfiles _profiles;
    private readonly ILogger _logger;

    /// <summary>
    /// Lets one pass of the watch or one command on the emulators run at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Not started until the first Start, so the first start never waits; the Restart after each
    /// start sets the base for the throttle.
    /// </summary>
    private readonly Stopwatch _sinceLastStart = new();
    /// <summary>
    /// Monotonic time base for the two dictionaries below, which hold offsets on this clock rather
    /// than wall times.
    /// </summary>
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    /// <summary>
    /// Keyed by emulator key: when a pass first saw the emulator running with an adb port, and when
    /// an attach was last launched. Both are used only inside Check, under the gate, and are
    /// cleared when the emulator is seen closed.
    /// </summary>
    private readonly Dictionary<string, TimeSpan> _runningSince = new();
    private readonly Dictionary<string, TimeSpan> _lastAttach = new();
    /// <summary>
    /// Attaches in flight, keyed by emulator key. It is concurrent because continuations on pool
    /// threads remove the entries outside the gate.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task> _attaching = new();

    public EmulatorWatcher(
        IEmulatorInstances emulators,
        DaemonRuntime runtime,
        IBots bots,
        IProfiles profiles,
        ILogger<EmulatorWatcher> logger)
    {
        _emulators = emulators;
        _runtime = runtime;
        _bots = bots;
        _profiles = profiles;
        _logger = logger;
    }

    /// <summary>
    /// The devices that are still being opened, for a test to wait until the devices are
    /// connected.
    /// </summary>
    internal Task AttachingDoneAsync() => Task.WhenAll(_attaching.Values.ToArray());

    /// <summary>
    /// One pass of the watch, ordered with the commands on the emulators.
    /// </summary>
    public async Task CheckAsync(CancellationToken cancellationToken)
    {
        // The token cancels the wait for the gate and a Task.Run that has not begun; a pass that
        // has begun runs to its end.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await Task.Run(Check, cancellationToken);
        } finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Reports Done without acting when the emulator already runs; otherwise starts it, throttled
    /// by Start.
    /// </summary>
    public Task<EmulatorCommandStatus> StartAsync(string key) => UnderGateAsync(() =>
    {
        EmulatorInstance? instance = Find(key);

        if (instance == null)
        {
            return EmulatorCommandStatus.UnknownEmulator;
        }

        if (!instance.IsRunning)
        {
            Start(instance);
        }

        return EmulatorCommandStatus.Done;
    });

    /// <summary>
    /// The farm is stopped first; if it does not stop within FarmStopTimeout, the emulator is left
    /// running and FarmDidNotStop is returned.
    /// </summary>
    public Task<EmulatorCommandStatus> StopAsync(string key) => UnderGateAsync(() =>
    {
        EmulatorInstance? instance = Find(key);

        if (instance == null)
        {
            return EmulatorCommandStatus.UnknownEmulator;
        }

        if (!StopFarmOf(instance))
        {
            return EmulatorCommandStatus.FarmDidNotStop;
        }

        Close(instance);
        return EmulatorCommandStatus.Done;
    });

    /// <summary>
    /// A null from EmulatorRequirements.Fix means there is nothing to change. Otherwise a running
    /// emulator has its farm stopped and is closed before Configure. The restart is then decided by
    /// reading IsRunning again on the same instance object.
    /// </summary>
    public Task<EmulatorCommandStatus> FixSettingsAsync(string key, EmulatorPreset preset) => UnderGateAsync(() =>
    {
        EmulatorInstance? instance = Find(key);

        if (instance == null)
        {
            return EmulatorCommandStatus.UnknownEmulator;
        }

        EmulatorSettings? fixedSettings = EmulatorRequirements.Fix(instance.Settings, preset);

        if (fixedSettings == null)
        {
            return EmulatorCommandStatus.Done;
        }

        if (instance.IsRunning)
        {
            if (!StopFarmOf(instance))
            {
                return EmulatorCommandStatus.FarmDidNotStop;
            }

            Close(instance);
        }

        _logger.LogInformation("Setting up the emulator {Emulator}: {Settings}.", instance.Key, fixedSettings);
        _emulators.Configure(instance, fixedSettings);

        if (instance.IsRunning)
        {
            Start(instance);
        }

        return EmulatorCommandStatus.Done;
    });

    /// <summary>
    /// Only instances whose AdbEnabled is exactly false count. Every running emulator of an
    /// affected kind is stopped, even one whose adb is already on. All farms are stopped before any
    /// emulator closes; if one fails, FarmDidNotStop is returned with nothing closed, though farms
    /// stopped earlier in the loop stay stopped. Example: three running emulators of one kind, one
    /// with adb off, all close, adb is turned on once, and the three start again at least three
    /// seconds apart.
    /// </summary>
    public Task<EmulatorCommandStatus> EnableAdbAsync() => UnderGateAsync(() =>
    {
        IReadOnlyList<EmulatorInstance> emulators = _emulators.List();
        List<EmulatorInstance> affected = emulators
            .Where(instance => instance.AdbEnabled == false)
            .ToList();

        if (affected.Count == 0)
        {
            return EmulatorCommandStatus.Done;
        }

        HashSet<GarneRia.Engine.Device.EmulatorKind> kinds = affected.Select(instance => instance.Kind).ToHashSet();
        List<EmulatorInstance> running = emulators
            .Where(instance => instance.IsRunning && kinds.Contains(instance.Kind))
            .ToList();

        foreach (EmulatorInstance instance in running)
        {
            if (!StopFarmOf(instance))
            {
                return EmulatorCommandStatus.FarmDidNotStop;
            }
        }

        foreach (EmulatorInstance instance in running)
        {
            Close(instance);
        }

        // The adb is turned on once for each kind of emulator.
        foreach (EmulatorInstance instance in affected
            .GroupBy(instance => instance.Kind)
            .Select(group => group.First()))
        {
            _logger.LogInformation("Turning on adb of the emulator {Emulator}.", instance.Kind);
            _emulators.EnableAdb(instance);
        }

        foreach (EmulatorInstance instance in running)
        {
            Start(instance);
        }

        return EmulatorCommandStatus.Done;
    });

    /// <summary>
    /// Commands block on sleeps and spin waits, so they run on the thread pool while holding the
    /// gate. Release in finally frees the gate even when the command throws, and the exception
    /// reaches the caller through the returned task. The wait takes no cancellation token.
    /// </summary>
    private async Task<EmulatorCommandStatus> UnderGateAsync(Func<EmulatorCommandStatus> command)
    {
        await _gate.WaitAsync();

        try
        {
            return await Task.Run(command);
        } finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns true when the emulator has no device or bot, or its farm is already stopped.
    /// Otherwise it asks the farm to stop and spins, blocking this thread, until the status reads
    /// Stopped or FarmStopTimeout passes, returning false on timeout.
    /// </summary>
    private bool StopFarmOf(EmulatorInstance instance)
    {
        IBot? bot = DeviceOf(instance) is { } device ? _bots.TryGet(device) : null;

        if (bot == null || bot.Farm.Status == ETaskStatus.Stopped)
        {
            return true;
        }

        bot.Farm.Stop();
        return SpinWait.SpinUntil(() => bot.Farm.Status == ETaskStatus.Stopped, FarmStopTimeout);
    }

    private void Close(EmulatorInstance instance)
    {
        _logger.LogInformation("Closing the emulator {Emulator}.", instance.Key);
        _emulators.Stop(instance);

        // It was stopped by hand: the watch must not say it closed by itself, nor stop a farm of it.
        if (DeviceOf(instance) is { EmulatorClosure: null } device)
        {
            // Host is not null here, since DeviceOf can find an entry only through it. A device
            // that already carries a closure is left as it is.
            _runtime.Host!.Devices.MarkEmulatorClosed(
                device, new EmulatorClosure(DateTime.UtcNow, true, false), instance.AdbPort);
        }
    }

    private void Start(EmulatorInstance instance)
    {
        // Example: if the last start was 1.2 s ago, the loop sleeps 1.8 s plus 1 ms, so the gap is
        // past StartInterval when checked again. It sleeps while holding the gate, so passes and
        // other commands wait as well.
        while (_sinceLastStart.IsRunning && _sinceLastStart.Elapsed < StartInterval)
        {
            Thread.Sleep(StartInterval - _sinceLastStart.Elapsed + TimeSpan.FromMilliseconds(1));
        }

        _logger.LogInformation("Starting the emulator {Emulator}.", instance.Key);
        _emulators.Start(instance);
        _sinceLastStart.Restart();
    }

    /// <summary>
    /// Null when there is no host yet or no device entry is bound to this emulator key.
    /// </summary>
    private DeviceEntry? DeviceOf(EmulatorInstance instance) =>
        _runtime.Host?.Devices.Devices.FirstOrDefault(entry => entry.EmulatorKey == instance.Key);

    /// <summary>
    /// Without a host there are no devices to match, so the pass does nothing. An exception for one
    /// emulator is logged, and the remaining emulators are still checked.
    /// </summary>
    private void Check()
    {
        BotHost? host = _runtime.Host;

        if (host == null)
        {
            return;
        }

        foreach (EmulatorInstance instance in _emulators.List())
        {
            try
            {
                if (instance.IsRunning)
                {
                    CheckRunning(host.Devices, instance);
                } else
                {
                    CheckClosed(host.Devices, instance);
                }
            } catch (Exception exception)
            {
                _logger.LogError(exception, "Can not check the emulator {Emulator}.", instance.Key);
            }
        }
    }

    private void CheckRunning(DeviceManager devices, EmulatorInstance instance)
    {
        // An emulator without an adb port can not be bound or attached, and its running time
        // starts counting only once a port is seen.
        if (instance.AdbPort is not { } port)
        {
            return;
        }

        TimeSpan now = _clock.Elapsed;
        if (!_runningSince.TryGetValue(instance.Key, out TimeSpan since))
        {
            // The first pass that sees it running starts the retry window now.
            _runningSince[instance.Key] = since = now;
        }

        // An attach still in flight is not launched twice; this check follows the recording of
        // since, so the window keeps counting meanwhile.
        if (_attaching.ContainsKey(instance.Key))
        {
            return;
        }

        // An emulator with no entry is bound to a new one on its port; a null from BindEmulator
        // counts as new.
        DeviceEntry? device = devices.Devices.FirstOrDefault(entry => entry.EmulatorKey == instance.Key)
            ?? devices.BindEmulator(instance.Key, port);

        TimeSpan? sinceLastAttach = _lastAttach.TryGetValue(instance.Key, out TimeSpan lastAttach)
            ? now - lastAttach
            : null;

        if (!NeedsAttach(device == null || device.EmulatorClosure != null, device?.IsConnected ?? false,
            now - since, sinceLastAttach))
        {
            return;
        }

        // Opening the device runs off the watch, so the watch does not wait for it.
        _lastAttach[instance.Key] = now;
        string key = instance.Key;
        Task attach = new(() => Attach(devices, instance, port));
        // The stored task is the continuation, so AttachingDoneAsync waits until the entry has
        // been removed.
        _attaching[key] = attach.ContinueWith(_ => _attaching.TryRemove(key, out _), TaskScheduler.Default);
        // Started once it is stored, so a quick attach can not remove its entry before it is there.
        attach.Start(TaskScheduler.Default);
    }

    /// <summary>
    /// Always attaches a new device or one marked closed. Never attaches a connected one, or any
    /// after RetryWindow. Otherwise attaches when there has been no attach yet or the last is at
    /// least RetryInterval old. Example: unconnected, running 40 s, last attach 10 s ago gives
    /// false; 15 s ago gives true; running 200 s gives false.
    /// </summary>
    internal static bool NeedsAttach(bool newOrClosed, bool connected, TimeSpan runningFor, TimeSpan? sinceLastAttach)
    {
        if (newOrClosed)
        {
            return true;
        }

        if (connected || runningFor > RetryWindow)
        {
            return false;
        }

        return sinceLastAttach is not { } delta || delta >= RetryInterval;
    }

    /// <summary>
    /// Runs on its own task with no observer, so every exception is caught and logged here. A null
    /// entry ends quietly, an unconnected one logs the entry's error, and a connected one is passed
    /// alone to DaemonApi.OpenConnected.
    /// </summary>
    private void Attach(DeviceManager devices, EmulatorInstance instance, int port)
    {
        try
        {
            DeviceEntry? entry = devices.AttachEmulator(instance.Key, port);

            if (entry == null)
            {
                return;
            }

            if (!entry.IsConnected)
            {
                _logger.LogWarning(
                    "The device {Device} of the emulator {Emulator} could not be opened: {Error}",
                    entry.Serial, instance.Key, entry.Error);
                return;
            }

            _logger.LogInformation("The emulator {Emulator} has started: device {Device}.", instance.Key, entry.Serial);
            DaemonApi.OpenConnected(_bots, _profiles, new[] { entry }, _logger);
        } catch (Exception exception)
        {
            _logger.LogError(exception, "Can not open the device of the emulator {Emulator}.", instance.Key);
        }
    }

    private void CheckClosed(DeviceManager devices, EmulatorInstance instance)
    {
        // Clearing both times gives the next start of this emulator a fresh retry window.
        _runningSince.Remove(instance.Key);
        _lastAttach.Remove(instance.Key);

        DeviceEntry? device = devices.Devices.FirstOrDefault(entry => entry.EmulatorKey == instance.Key);

        // Nothing to do for an emulator without a device, or one already marked closed, either by
        // Close or by an earlier pass.
        if (device == null || device.EmulatorClosure != null)
        {
            return;
        }

        // An emulator whose adb still answers is not taken as closed.
        if (instance.AdbPort is { } port && devices.IsEmulatorOnline(port))
        {
            return;
        }

        IBot? bot = _bots.TryGet(device);
        // True only when a bot exists and its farm is not yet stopped; it then sets the warning
        // text and is stored in the closure.
        bool farmStopped = bot != null && bot.Farm.Status != ETaskStatus.Stopped;

        _logger.LogWarning("The emulator {Emulator} has closed{Farm}.",
            instance.Key, farmStopped ? "; its farm is stopped" : "");

        if (farmStopped)
        {
            bot!.StopFarmWithWarning(
                LogTitle,
                "The emulator " + instance.DisplayName + " was closed. The farm is stopped.",
                string.Format(SBotMessages.EmulatorClosedTelegramInformerTxt, device.Info.DisplayName));
        }

        // Marked as not by hand. Later passes return early above, and when the emulator runs
        // again, CheckRunning sees the closure and attaches anew.
        devices.MarkEmulatorClosed(device, new EmulatorClosure(DateTime.UtcNow, false, farmStopped), instance.AdbPort);
    }

    /// <summary>
    /// Looks the key up in a new List() call each time; a null result gives UnknownEmulator.
    /// </summary>
    private EmulatorInstance? Find(string key) =>
        _emulators.List().FirstOrDefault(instance => instance.Key == key);
}

/// <summary>
/// The worker that runs the <see cref="EmulatorWatcher"/> on its own clock.
/// </summary>
public sealed class EmulatorWatcherWorker : BackgroundService
{
    /// <summary>
    /// The first pass runs one interval after start, not at once, since PeriodicTimer signals only
    /// on ticks.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

    private readonly EmulatorWatcher _watcher;
    private readonly ILogger _logger;

    public EmulatorWatcherWorker(EmulatorWatcher watcher, ILogger<EmulatorWatcherWorker> logger)
    {
        _watcher = watcher;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            using PeriodicTimer timer = new(Interval);

            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                // A failed pass is logged and the loop goes on; cancellation ends the loop, and
                // the outer catch makes stopping quiet.
                try
                {
                    await _watcher.CheckAsync(stoppingToken);
                } catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    _logger.LogError(exception, "The check of the emulators failed.");
                }
            }
        } catch (OperationCanceledException)
        {
        }
    }
}
