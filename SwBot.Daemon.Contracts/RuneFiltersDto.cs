namespace SwBot.Daemon.Contracts;

/// <summary>Wrapper around a RuneFilterDto list.</summary>
public sealed record RuneFiltersDto(IReadOnlyList<RuneFilterDto> Filters);
