namespace SwBot.Daemon.Contracts;

// A grind grant's arena-cost band.
public enum LevelBand
{
    Level0To2,

    Level3To5,

    Level6To8,

    Level9To11,

    Level12Plus,
}
