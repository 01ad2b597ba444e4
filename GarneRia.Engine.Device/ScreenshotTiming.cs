namespace GarneRia.Engine.Device;

/// <summary>
/// How long one screenshot took to get.
/// </summary>
/// <param name="AtUtc">When the screenshot finished, in UTC.</param>
/// <param name="CaptureMs">Time the emulator took to compose and deliver the frame.</param>
/// <param name="TotalMs">Time one call of <see cref="IDeviceController.DoScreenShot"/> took.</param>
public readonly record struct ScreenshotTiming(DateTime AtUtc, double CaptureMs, double TotalMs)
{
    /// <summary>How many screenshots per second this is, <c>0</c> when it was not measured.</summary>
    public double CaptureFps => CaptureMs <= 0 ? 0 : 1000.0 / CaptureMs;
}
