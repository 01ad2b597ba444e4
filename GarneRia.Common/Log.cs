using System.Text;

namespace GarneRia.Common;

/// <summary>
/// Writes the program's log files: one file per log name, under <see cref="LogDirectoryPath"/>.
/// </summary>
public static class Log
{
    /// <summary>
    /// The log that a message goes to when no log name is given.
    /// </summary>
    public const string DefaultLogName = "main";

    private static readonly object Gate = new();

    /// <summary>
    /// The folder of the log files; SWBOT_LOG_DIR moves it, else it lies under the local application data.
    /// </summary>
    public static string LogDirectoryPath { get; set; } =
        Environment.GetEnvironmentVariable("SWBOT_LOG_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SwBot", "Logs");

    public static void Trace(string msg, string? logName = null) => Write("TRACE", msg, logName);

    public static void Debug(string msg, string? logName = null) => Write("DEBUG", msg, logName);

    public static void Info(string msg, string? logName = null) => Write("INFO", msg, logName);

    public static void Error(string msg, string? logName = null) => Write("ERROR", msg, logName);

    public static void Error(Exception ex, string? msg = null, string? logName = null) =>
        Write("ERROR", (msg is null ? "" : msg + " ") + ex, logName);

    private static void Write(string level, string msg, string? logName)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {msg}{Environment.NewLine}";
        var name = string.IsNullOrWhiteSpace(logName) ? DefaultLogName : logName;
        foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        lock (Gate)
        {
            try
            {
                Directory.CreateDirectory(LogDirectoryPath);
                File.AppendAllText(Path.Combine(LogDirectoryPath, name + ".log"), line, Encoding.UTF8);
            }
            catch (IOException)
            {
                // A log that can't be written never stops the caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
