namespace SwBot.Daemon.Contracts;

// A game interlude the farm runtime is currently relaying through.
public enum Interlude
{
    None,

    Arena,

    MagicShop,

    Main,

    Event,
}
