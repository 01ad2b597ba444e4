namespace GarneRia.Engine.Device;

/// <summary>
/// Расширение для проверки файла.
/// </summary>
public static class FileInfoEx
{
    /// <summary>
    /// Проверка файла на блокировку.
    /// </summary>
    /// <param name="file">Проверяемый файл.</param>
    /// <returns>True, если файл уже используется.</returns>
    public static bool IsLocked(this FileInfo file)
    {
        FileStream? stream = null;

        try
        {
            stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            //or does not exist (has already been processed)
            return true;
        }
        finally
        {
            stream?.Dispose();
        }

        return false;
    }
}
