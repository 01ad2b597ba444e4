namespace SwBot.Daemon.Contracts;

// An artifact's main stat as a filter asks for it: HP%, ATK%, DEF% or SPD.
public enum ArtifactMainStat
{
    Hp,

    Atk,

    Def,

    Spd,
}
