/*
 * Checks EmulatorRequirements: Issues names each setting that misses its requirement with the
 * actual and required value, and Fix gives only the values a preset changes, null when none
 * change; Unknown settings raise nothing.
 */
using GarneRia.Engine.Device;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Device;

public sealed class EmulatorRequirementsTests
{
    /// <summary>
    /// Fails all five checks.
    /// </summary>
    private static readonly EmulatorSettings Wrong = new(1600, 900, 320, 2048, 1, EmulatorRenderer.DirectX);

    [Fact]
    public void Settings_that_fit_or_are_unknown_raise_no_issue_and_need_no_fix()
    {
        var fit = new EmulatorSettings(1280, 720, 240, 3072, 2, EmulatorRenderer.OpenGL);
        Assert.Empty(EmulatorRequirements.Issues(fit));
        Assert.Empty(EmulatorRequirements.Issues(EmulatorSettings.Unknown));
        Assert.Null(EmulatorRequirements.Fix(fit, EmulatorPreset.Minimal));
        Assert.Null(EmulatorRequirements.Fix(EmulatorSettings.Unknown, EmulatorPreset.Recommended));
        // The recommended preset asks more memory and cores than the minimum that passes the check.
        Assert.Equal(new EmulatorSettings(null, null, null, 4096, 4, null), EmulatorRequirements.Fix(fit, EmulatorPreset.Recommended));
    }

    [Fact]
    public void Wrong_settings_are_each_reported_and_fixed()
    {
        Assert.Equal(
            ["Resolution 1600 x 900 1280 x 720", "Dpi 320 240", "Ram 2048 3072", "Cpus 1 2", "Renderer DirectX OpenGL"],
            EmulatorRequirements.Issues(Wrong).Select(issue => $"{issue.Setting} {issue.Actual} {issue.Required}"));
        // Minimal sets each failing value to the required one Issues lists.
        Assert.Equal(new EmulatorSettings(1280, 720, 240, 3072, 2, EmulatorRenderer.OpenGL), EmulatorRequirements.Fix(Wrong, EmulatorPreset.Minimal));
    }
}
