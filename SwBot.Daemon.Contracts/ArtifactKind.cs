namespace SwBot.Daemon.Contracts;

// An artifact's kind: nine kinds - four battle roles, five elements.
public enum ArtifactKind
{
    Attack,

    Defense,

    Hp,

    Support,

    Fire,

    Water,

    Wind,

    Light,

    Dark,
}
