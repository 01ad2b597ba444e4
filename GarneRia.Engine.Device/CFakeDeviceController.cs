/*
 * Replays screenshots from a local folder in place of a real device. The constructor records the
 * folder's files sorted by name. Each DoScreenShot call copies the next recorded file into the
 * same folder under the caller's name. Input and process commands only log and report success.
 * Dispose deletes every folder file that was not recorded, plus the Temp subfolder.
 * LocalScreenPath must be assigned before LoadScreens runs, because LoadScreens reads it.
 */
using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Класс фейкового контроллера устройства. Используется для работы с локальными скриншотами.
/// </summary>
public class CFakeDeviceController : IDeviceController, IDisposable
{
    /// <summary>
    /// Position of the next recorded file to hand out; it rises by one per DoScreenShot call.
    /// </summary>
    private int _index;
    /// <summary>
    /// Full paths present at construction. The list is never extended, so copies made by
    /// DoScreenShot are neither replayed nor kept by Dispose.
    /// </summary>
    private readonly List<string> _files = [];

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="localScreenPath">Папка со скриншотами.</param>
    /// <param name="deviceInfo">Информация об устройстве.</param>
    public CFakeDeviceController(string localScreenPath, IDeviceInfo deviceInfo)
    {
        LocalScreenPath = localScreenPath;
        DeviceInfo = deviceInfo;
        LoadScreens();
        _index = 0;
    }

    /// <summary>
    /// Информация об устройстве, с которым осуществляется работа.
    /// </summary>
    public IDeviceInfo DeviceInfo { get; }

    /// <summary>
    /// Папка, в которую осуществляется сохранение скринов.
    /// </summary>
    public string LocalScreenPath { get; }

    /// <summary>
    /// No capture is ever timed here, so this is always zero.
    /// </summary>
    public TimeSpan LastCaptureTime => TimeSpan.Zero;

    /// <summary>
    /// Получение скриншота с устройства.
    /// </summary>
    /// <returns>Полный путь до файла скриншота.</returns>
    public string DoScreenShot(string fileName)
    {
        // With 3 recorded files, the fourth call sees _index 3 and throws instead of wrapping
        // around.
        if (_index >= _files.Count)
            throw new Exception("Screenshots is gone.");
        var source = _files[_index];
        var target = Path.Combine(LocalScreenPath, fileName);
        // The copy overwrites, so reusing a fileName replaces the earlier copy instead of failing.
        File.Copy(source, target, true);
        _index++;
        return target;
    }

    public byte[] GetRawScreenshot() => throw new NotSupportedException();

    public bool StartAppProcess(string processName)
    {
        Log.Trace($"FAKE DEVICE: StartAppProcess");
        return true;
    }

    public bool KillAppProcess(string processName)
    {
        Log.Trace($"FAKE DEVICE: KillAppProcess");
        return true;
    }

    public bool IsProcessActive(string processName)
    {
        Log.Trace($"FAKE DEVICE: IsProcessActive");
        return true;
    }

    public string? FindProcessNameByPrefix(string processNamePrefix)
    {
        Log.Trace($"FAKE DEVICE: GetProcessNameByPrefix");
        // Null means no process name matches the prefix.
        return null;
    }

    public bool InputText(string text)
    {
        Log.Trace($"FAKE DEVICE: InputText");
        return true;
    }

    public bool SendKeyevent(KeyCode keyCode)
    {
        Log.Trace($"FAKE DEVICE: SendKeyevent");
        return true;
    }

    public bool SendKeyevent()
    {
        Log.Trace($"FAKE DEVICE: SendKeyevent");
        return true;
    }

    public bool Touch(int x, int y, int count = 1)
    {
        Log.Trace($"FAKE DEVICE: touch {x}, {y}");
        return true;
    }

    public bool LongTouch(int x, int y)
    {
        Log.Trace($"FAKE DEVICE: LongTouch");
        return true;
    }

    public bool Swipe(int x1, int y1, int x2, int y2)
    {
        Log.Trace($"FAKE DEVICE: Swipe");
        return true;
    }

    public bool Swipe(int x1, int y1, int x2, int y2, int swipeDuration)
    {
        Log.Trace($"FAKE DEVICE: Swipe with duration");
        return true;
    }

    public string GetProxyServerSettings()
    {
        Log.Trace($"FAKE DEVICE: GetProxyServerSettings");
        return "";
    }

    public bool SetProxyServerSettings()
    {
        Log.Trace($"FAKE DEVICE: SetProxyServerSettings");
        return true;
    }

    public void ConnectToDevice()
    {
        Log.Trace($"FAKE DEVICE: ConnectToDevice");
    }

    private void LoadScreens()
    {
        var folder = new DirectoryInfo(LocalScreenPath);
        // Ordinal-free name ordering decides replay order, for example "01.png" before "02.png".
        foreach (var file in folder.GetFiles().OrderBy(t => t.Name))
            _files.Add(file.FullName);
    }

    public void Dispose()
    {
        //очистка новых файлов
        var folder = new DirectoryInfo(LocalScreenPath);
        foreach (var file in folder.GetFiles())
        {
            // Paths are compared exactly against the recorded full paths, so only files added
            // after construction are deleted.
            if (!_files.Contains(file.FullName))
                file.Delete();
        }

        //полная очистка папки Temp
        var tempFolder = Path.Combine(LocalScreenPath, "Temp");
        // The recursive delete removes Temp together with everything inside it.
        if (Directory.Exists(tempFolder))
            Directory.Delete(tempFolder, true);
    }
}
