namespace GarneRia.Engine.Device;

/// <summary>
/// Расширение для вывода имени девайса с удаленными недопустимыми символами.
/// </summary>
public static class DeviceInfoEx
{
    /// <summary>
    /// Извлечение имени устройства.
    /// </summary>
    /// <returns>Дружесвенное имя устройства.</returns>
    public static string GetFriendlyName(this IDeviceInfo deviceInfo)
    {
        var serial = deviceInfo.Serial.Replace(' ', '_').Replace('.', '_').Replace(':', '_')
            .Trim([' ', '_', '\t']);
        for (var i = 0; i < serial.Length; i++)
            if (serial[i] == '\t')
            {
                serial = serial[..i];
                break;
            }

        return serial;
    }
}
