namespace SwBot.Daemon.Contracts;

/// <summary>One optimizer stat with its value, distinguishing flat from percentage stats.</summary>
/// <param name="Percent">Whether <paramref name="Value"/> is a percentage rather than a flat amount.</param>
public sealed record RuneStatDto(string Name, int Value, bool Percent);
