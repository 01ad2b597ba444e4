using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Filtro de artefactos.
/// Valores por miembro REQUERIDOS (sin default).
/// </summary>
public sealed record ArtifactFilterDto(
    bool Enabled,
    string Name,
    IReadOnlyList<ArtifactKind> Kinds,
    IReadOnlyList<ArtifactMainStat> MainStats,
    ArtifactGrade MinGrade,
    int GoodEffects,
    IReadOnlyList<ArtifactEffect> Effects);

/// <summary>
/// Conjunto de filtros de artefactos.
/// </summary>
public sealed record ArtifactFiltersDto(IReadOnlyList<ArtifactFilterDto> Filters);
