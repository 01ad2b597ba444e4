namespace GarneRia.Engine.Device;

/// <summary> Excepton for timeout in ADB interface </summary>
public class AdbTimeoutException : Exception
{
    /// <summary> </summary>
    /// <param name="command">command type</param>
    public AdbTimeoutException(string command) : base($"Adb timeout while do command: {command}")
    {
    }

    /// <summary> empty constructor fo inheritance </summary>
    public AdbTimeoutException() : base("Adb timeout!")
    {
    }
}
