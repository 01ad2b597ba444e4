namespace GarneRia.Engine.Device;

/// <summary>Which handset emulator is behind a device's ADB port.</summary>
public enum EmulatorKind
{
    BlueStacks,
}
