namespace SwBot.Daemon.Contracts;

// The five artifact grades.
public enum ArtifactGrade
{
    Common,

    Magic,

    Rare,

    Hero,

    Legend,
}
