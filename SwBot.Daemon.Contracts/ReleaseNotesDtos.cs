using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

// Transport projection of the release log for a remote client.
public sealed record ReleaseNotesSectionDto(
    ReleaseNotesKind Kind,
    string Title,
    IReadOnlyList<string> Items);

public sealed record ReleaseNotesVersionDto(
    string Version,
    string Url,
    string Date,
    IReadOnlyList<ReleaseNotesSectionDto> Sections);

public sealed record ReleaseNotesDto(
    IReadOnlyList<ReleaseNotesVersionDto> Versions,
    bool HasMore,
    string AllUrl);
