namespace SwBot.Daemon.Contracts;

// An artifact's main stat: flat HP/ATK/DEF only.
public enum ArtifactMainStat
{
    Hp,

    Atk,

    Def,
}
