using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>
/// One rule of the artifact filters: an artifact passes when its kind is among Types, its main
/// stat among MainProperties, its grade at least MinimumGrade (see <see cref="Grade"/>) and at
/// least CountGoodProperties of its effects among Properties. No kinds or no main stats put no
/// bound.
/// </summary>
public class CArtifactFilter
{
    public CArtifactFilter() { }

    public CArtifactFilter(bool isEnabled, string name, EArtifactType type, Stat[] mainProperties, Grade minimumGrade,
        int countGoodProperties, EArtifactProperty[] properties)
    {
        IsEnabled = isEnabled;
        Name = name;
        Types = type;
        MainProperties = mainProperties;
        MinimumGrade = minimumGrade;
        CountGoodProperties = countGoodProperties;
        Properties = properties;
    }

    public bool IsEnabled { get; set; }

    public string Name { get; set; }

    public EArtifactType Types { get; set; }

    public Stat[] MainProperties { get; set; } = [];

    public Grade MinimumGrade { get; set; } = Grade.None;

    public int CountGoodProperties { get; set; }

    public EArtifactProperty[] Properties { get; set; } = [];
}
