/*
 * Gives the profile's filters, rune profiles and RTA book, each made on first read through Part,
 * cached under its property name and made anew after SwitchProfile.
 */
using SwBot.Core.Actions.Farm;
using SwBot.Core.Runes;
using SwBot.Core.Services;

namespace SwBot.Core.Hosting;

/// <summary>The filters, rune profiles and RTA book of the bot's settings profile.</summary>
public partial class BotInstance
{
    public CRuneFilters RuneFilters => Part(() => CRuneFilters.Load(ProfileId));

    public CArtifactFilters ArtifactFilters => Part(() => CArtifactFilters.Load(ProfileId));

    public CGrindFilters GrindFilters => Part(() => CGrindFilters.Load(ProfileId));

    /// <summary>
    /// Constructed from the profile id rather than loaded like the filters above; it is still
    /// cached and disposed with the profile's other parts.
    /// </summary>
    public CRuneProfiles RuneProfiles => Part(() => new CRuneProfiles(ProfileId));

    public CRtaMonsterBook RtaMonsters => Part(() => new CRtaMonsterBook(ProfileId));
}
