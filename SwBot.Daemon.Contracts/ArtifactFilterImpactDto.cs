namespace SwBot.Daemon.Contracts;

/// <summary>
/// Impacto de un filtro: artefactos que mantiene (Keeps) y los que solo él mantiene (OnlyThis).
/// </summary>
public sealed record ArtifactFilterImpactDto(
    int Keeps,
    int OnlyThis);
