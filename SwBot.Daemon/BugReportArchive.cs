using System.IO.Compression;
using System.Text;

namespace SwBot.Daemon;

/// <summary>Where the daemon keeps what a bug report needs.</summary>
public interface IBugReportFiles
{
    /// <summary>The settings documents of a profile, by their file name.</summary>
    IReadOnlyDictionary<string, string> Settings(Guid profileId);

    /// <summary>The file of the log of that name.</summary>
    string LogFile(string logName);

    string MainLogName { get; }

    string ResourcesFile { get; }
}

/// <summary>A text that goes into the report under <paramref name="Name"/>.</summary>
public sealed record BugReportText(string Name, string Text);

/// <summary>A file that goes into the report under <paramref name="Name"/>, if it is there.</summary>
public sealed record BugReportFile(string Name, string Path);

/// <summary>The zip of a bug report.</summary>
public static class BugReportArchive
{
    /// <summary>
    /// Writes the texts and the files that exist. Files are read while others may still write them.
    /// </summary>
    public static void Write(Stream output, IEnumerable<BugReportText> texts, IEnumerable<BugReportFile> files)
    {
        using var zip = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true);
        foreach (var text in texts)
        {
            using var entry = new StreamWriter(zip.CreateEntry(text.Name).Open(), new UTF8Encoding(false));
            entry.Write(text.Text);
        }

        foreach (var file in files.Where(file => File.Exists(file.Path)))
        {
            using var source = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var entry = zip.CreateEntry(file.Name).Open();
            source.CopyTo(entry);
        }
    }
}
