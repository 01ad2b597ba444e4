using SwBot.Core.Settings;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Services;

/// <summary>
/// The artifact filters of a settings profile, kept as its document "ArtifactFilters"; a profile
/// that has none starts from <see cref="GetDefaultFilters"/>. Without a profile the list only
/// judges artifacts and cannot be saved.
/// </summary>
public class CArtifactFilters(CArtifactFilter[] filters, Guid? profile)
{
    public const string DocumentName = "ArtifactFilters";

    public CArtifactFilter[] ArtifactFilters { get; set; } = filters;

    public static CArtifactFilters Load(Guid profile) =>
        new(ProfileDocuments.Load<CArtifactFilter[]>(profile, DocumentName) ?? GetDefaultFilters(), profile);

    /// <summary>Throws IOException or UnauthorizedAccessException.</summary>
    public void Save() => ProfileDocuments.Save(profile ?? throw new InvalidOperationException("These filters belong to no profile."),
        DocumentName, ArtifactFilters);

    /// <summary>The positions of the enabled filters the artifact passes.</summary>
    public IReadOnlyList<int> PassedIndexes(CArtifact artifact) =>
        [.. Enumerable.Range(0, ArtifactFilters.Length).Where(index => Passes(ArtifactFilters[index], artifact))];

    private static bool Passes(CArtifactFilter filter, CArtifact artifact) =>
        filter.IsEnabled
        && (filter.Types == EArtifactType.None || (filter.Types & artifact.Type) != 0)
        && (filter.MainProperties.Length == 0 || filter.MainProperties.Any(stat => stat.StatType == artifact.Main.StatType))
        && filter.MinimumGrade != Grade.Discard
        && (filter.MinimumGrade is < Grade.Grade1ToGrade2 or > Grade.Grade4ToGrade5
            || artifact.Grade >= Grade.Common + (filter.MinimumGrade - Grade.Grade1ToGrade2))
        && artifact.Properties.Count(filter.Properties.Contains) >= filter.CountGoodProperties;

    /// <summary>Hero and legend artifacts with two of the effects most builds want.</summary>
    public static CArtifactFilter[] GetDefaultFilters() =>
    [
        new(true, "Two good effects", EArtifactType.None, [], Grade.Grade4ToGrade5, 2,
        [
            EArtifactProperty.CritDmg, EArtifactProperty.SpdIncreasingEffect, EArtifactProperty.AtkIncreasingEffect,
            EArtifactProperty.DefIncreasingEffect, EArtifactProperty.AdditionalDamageByOfHp, EArtifactProperty.AdditionalDamageByAtk,
            EArtifactProperty.AdditionalDamageByOfDed, EArtifactProperty.AdditionalDamageByOfSpd, EArtifactProperty.LifeDrain,
            EArtifactProperty.Recovery, EArtifactProperty.Accuracy, EArtifactProperty.CritDmgReceived,
        ]),
    ];
}
