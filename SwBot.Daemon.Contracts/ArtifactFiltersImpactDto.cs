/*
 * Immutable record holding artifact counts in total, kept and not kept, plus one impact entry per
 * filter.
 */
namespace SwBot.Daemon.Contracts
{
    public sealed record ArtifactFiltersImpactDto(
        int Artifacts,
        int Kept,
        int NotKept,
        IReadOnlyList<ArtifactFilterImpactDto> Filters);
}
