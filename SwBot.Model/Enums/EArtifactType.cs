namespace SwBot.Model.Enums;

/// <summary>The kind of an artifact; a filter holds several as flags.</summary>
[Flags]
public enum EArtifactType
{
    None = 0,
    Attack = 1,
    Defense = 2,
    Hp = 4,
    Support = 8,
    Fire = 16,
    Water = 32,
    Wind = 64,
    Light = 128,
    Dark = 256,
}
