using SwBot.Core.EventPacks;

namespace SwBot.Daemon;

public partial interface IBot
{
    /// <summary>The ids of the event packs the bot's profile has turned on.</summary>
    IReadOnlyList<string> EnabledEventPackIds { get; }

    /// <summary>Runs an event pack on the device, on fresh screenshots.</summary>
    CEventPackResult RunEventPack(CEventPackStore store, CEventPack pack, double threshold);
}
