namespace SwBot.Daemon.Contracts;

// A grind's quality: Common, Magic, Rare, Hero, Legend, Ancient.
public enum GrindGrade
{
    Common,

    Magic,

    Rare,

    Hero,

    Legend,

    Ancient,
}
