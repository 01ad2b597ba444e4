using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Интерфейс для ADB.
/// </summary>
public interface IAdb
{
    /// <summary>
    /// Выполняемая команда.
    /// </summary>
    /// <param name="command">Выполняемая команда.</param>
    /// <param name="timeout">Таймоут выполнения команды.</param>
    /// <returns>Результат выполнения.</returns>
    string RunCommand(string command, TimeSpan timeout = default);

    /// <summary>
    /// Перезапуск adb сервера.
    /// </summary>
    void Restart();

    /// <summary>Starts ADB server</summary>
    void StartServer();

    /// <summary>Stops ADB server</summary>
    void StopServer();

    /// <summary>Lists the ADB devices</summary>
    IReadOnlyList<IDeviceInfo> GetDevices();

    /// <summary>Targets an ADB device</summary>
    IAdbTargeted Target(string serialNumber);

    /// <summary>Runs the given ADB command</summary>
    string RunCommand(string command);
}

/// <summary>
/// Расширение для десериализации.
/// </summary>
public static class SerializationInfoEx
{
    /// <summary>
    /// Безопасное извлечение параметра из десериализованных параметров.
    /// </summary>
    /// <param name="info">Десериализованные параметры.</param>
    /// <param name="name">Имя параметра.</param>
    /// <param name="type">Тип параметра.</param>
    /// <param name="defaultValue">Значение по умолчанию.</param>
    /// <returns>Значение параметра.</returns>
    public static object? GetValueOrDefault(
        this System.Runtime.Serialization.SerializationInfo info,
        string name,
        Type type,
        object? defaultValue)
    {
        try
        {
            return info.GetValue(name, type);
        }
        catch
        {
            return defaultValue;
        }
    }
}
