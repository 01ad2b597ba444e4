using SwBot.Core.Actions.Farm;
using SwBot.Core.Runes;
using SwBot.Core.Services;

namespace SwBot.Daemon;

public partial interface IBot
{
    CRuneFilters RuneFilters { get; }

    CArtifactFilters ArtifactFilters { get; }

    CGrindFilters GrindFilters { get; }

    CRuneProfiles RuneProfiles { get; }

    CRtaMonsterBook RtaMonsters { get; }
}
