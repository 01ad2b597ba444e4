namespace GarneRia.Engine.Device;

/// <summary> Excepton for ADB interface </summary>
public class AdbException : Exception
{
    /// <summary> What ADB was used </summary>
    public IAdb? Adb { get; private set; }

    /// <param name="message">descriptive message</param>
    /// <param name="adb">ADB implementation</param>
    public AdbException(string message, IAdb? adb) : base(message)
    {
        Adb = adb;
    }

    /// <param name="message">descriptive message</param>
    /// <param name="adb">ADB implementation</param>
    /// <param name="inner">inner exception </param>
    public AdbException(string message, IAdb? adb, Exception? inner) : base(message, inner)
    {
        Adb = adb;
    }


    /// <summary> empty constructor for inheritance </summary>
    public AdbException() : base("Fail to execute ADB command")
    {
    }
}
