namespace SwBot.Daemon.Contracts;

// A grind grant's quality: Common, Magic, Rare, Hero, Legend.
public enum GrindGrade
{
    Common,

    Magic,

    Rare,

    Hero,

    Legend,
}
