namespace SwBot.Daemon.Contracts;

/// <summary>Looks for a piece of a screenshot (base64 picture) or, without one, a sample the bot has by name.</summary>
public sealed record MatSampleFindRequest(
    string? Name,
    string? ImageBase64,
    double Threshold,
    MatSampleAreaDto? SearchArea = null);

/// <summary>The subfolders of the texture folder, '/' between parts.</summary>
public sealed record MatSampleFoldersDto(
    IReadOnlyList<string> Folders);
