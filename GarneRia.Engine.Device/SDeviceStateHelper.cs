/*
 * Maps an adb device-state word to DeviceState, ignoring case.
 */
namespace GarneRia.Engine.Device;

public static class SDeviceStateHelper
{
    public static DeviceState GetStateFromString(string state)
    {
        // "device" maps to Online and "no permissions" to NoPermissions. Any other text is parsed
        // as an enum name, and null or unmatched text gives Unknown.
        return string.Equals(state, "device", StringComparison.OrdinalIgnoreCase)
            ? DeviceState.Online
            :
            string.Equals(state, "no permissions", StringComparison.OrdinalIgnoreCase)
                ? DeviceState.NoPermissions
                : Enum.TryParse(state, true, out DeviceState resultState) ? resultState : DeviceState.Unknown;
    }
}
