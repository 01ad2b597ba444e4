using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>An artifact as the game shows it: its kind, main stat, grade and effects.</summary>
public class CArtifact
{
    public EArtifactType Type { get; set; }

    public Stat Main { get; set; } = new();

    public Grade Grade { get; set; } = Grade.None;

    public List<EArtifactProperty> Properties { get; set; } = [];
}
