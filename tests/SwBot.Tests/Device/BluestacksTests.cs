/*
 * Lists, configures, enables adb on, starts and stops the BlueStacks instances read from the
 * folder CopyBluestacks returns, a copy whose bluestacks.conf the test can rewrite, and checks
 * that a missing install yields no instances.
 */
using GarneRia.Engine.Device;

namespace SwBot.Tests.Device;

/// <summary>
/// The BlueStacks instances of the stand-in install (stubs/bluestacks), copied so that it can be rewritten.
/// </summary>
[Collection(FakeAdb.Collection)]
public sealed class BluestacksTests
{
    [Fact]
    public void Instances_are_listed_configured_and_started_from_the_install()
    {
        using var adb = new FakeAdb();
        var folder = adb.CopyBluestacks();
        var emulators = EmulatorInstances.ForCurrentPlatform(folder);

        var listed = emulators.List();
        Assert.Equal(["BlueStacks:Main Main 5555", "BlueStacks:Main_1 Second 5565"],
            listed.Select(instance => $"{instance.Key} {instance.DisplayName} {instance.AdbPort}"));
        // Every instance starts stopped, with AdbEnabled false rather than null.
        Assert.All(listed, instance => Assert.False(instance.IsRunning || instance.AdbEnabled != false));
        Assert.Equal(new EmulatorSettings(1600, 900, 320, 2048, 1, EmulatorRenderer.DirectX), listed[1].Settings);

        // Null members leave their values alone: dpi 320 and 2048 of memory stay, while
        // resolution, cpus and renderer change.
        emulators.Configure(listed[1], new EmulatorSettings(1280, 720, null, null, 4, EmulatorRenderer.OpenGL));
        emulators.EnableAdb(listed[0]);
        var second = emulators.List()[1];
        Assert.Equal(new EmulatorSettings(1280, 720, 320, 2048, 4, EmulatorRenderer.OpenGL), second.Settings);
        Assert.True(second.AdbEnabled);
        // Each setting is written as a bst.instance.<name>.<key> line with a quoted value.
        Assert.Contains("bst.instance.Main_1.cpus=\"4\"", File.ReadAllLines(Path.Combine(folder, "bluestacks.conf")));

        emulators.Start(second);
        try
        {
            Assert.True(SpinWait.SpinUntil(() => emulators.List()[1].IsRunning && Listed(), 5000));
            Assert.False(emulators.List()[0].IsRunning);
        }
        finally
        {
            // Stopping in finally keeps a failed assertion from leaving the instance running.
            emulators.Stop(second);
        }
        Assert.False(emulators.List()[1].IsRunning);
        Assert.False(Listed());
    }

    [Fact]
    public void Without_an_install_there_are_no_instances()
    {
        using var adb = new FakeAdb();
        Assert.Empty(EmulatorInstances.ForCurrentPlatform(Path.Combine(adb.State, "none")).List());
        // Off Windows the default install gives the shared NoEmulatorInstances.Instance.
        if (!OperatingSystem.IsWindows())
            Assert.Same(NoEmulatorInstances.Instance, EmulatorInstances.ForCurrentPlatform());
    }

    private static bool Listed() =>
        CAdb.New(FakeAdb.AdbPath).GetDevices().Any(device => device.Serial == "127.0.0.1:5565");
}
