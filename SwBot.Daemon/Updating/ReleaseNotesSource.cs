using System.Net.Http.Json;
using SwBot.Core.Paths;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon.Updating;

/// <summary>
/// Reads the notes of versions from the site of the bot: one JSON document per version under
/// <see cref="SDownloads.ReleaseNotesUri"/>.
/// </summary>
public sealed class ReleaseNotesSource
{
    /// <summary>At most this many versions are read, the newest ones.</summary>
    private const int MaxVersions = 10;

    private readonly HttpClient _http;
    private readonly ILogger<ReleaseNotesSource> _logger;

    public ReleaseNotesSource(HttpClient http, ILogger<ReleaseNotesSource> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>
    /// The notes of <paramref name="versions"/> (oldest first) in the language asked, newest first;
    /// a version whose notes can't be read is left out. Null when none can.
    /// </summary>
    public async Task<ReleaseNotesDto?> GetAsync(IReadOnlyList<string> versions, string? lang, CancellationToken cancellationToken)
    {
        var query = string.IsNullOrEmpty(lang) ? "" : "?lang=" + Uri.EscapeDataString(lang);
        var notes = new List<ReleaseNotesVersionDto>();
        foreach (var version in versions.Reverse().Take(MaxVersions))
        {
            try
            {
                var uri = new Uri(SDownloads.ReleaseNotesUri, Uri.EscapeDataString(version) + ".json" + query);
                if (await _http.GetFromJsonAsync<ReleaseNotesVersionDto>(uri, cancellationToken) is { } note)
                    notes.Add(note);
            }
            catch (Exception error) when (error is HttpRequestException or System.Text.Json.JsonException
                                              || error is TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning("The notes of {Version} can not be read: {Error}", version, error.Message);
            }
        }

        return notes.Count == 0 ? null
            : new(notes, versions.Count > MaxVersions, new Uri(SDownloads.ReleaseNotesUri, query).ToString());
    }
}
