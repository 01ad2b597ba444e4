using SwBot.Core.EventPacks;
using SwBot.Core.Settings;

namespace SwBot.Core.Hosting;

public partial class BotInstance
{
    /// <summary>The profile's document that lists the ids of the event packs turned on.</summary>
    private const string EventPacksDocument = "event-packs";

    /// <summary>The ids of the event packs the profile has turned on; none when it never chose.</summary>
    public IReadOnlyList<string> EnabledEventPackIds => ProfileDocuments.Load<string[]>(ProfileId, EventPacksDocument) ?? [];

    /// <summary>
    /// Runs an event pack on this device: each step takes a fresh screenshot and taps through the
    /// device, and the waits are real.
    /// </summary>
    public CEventPackResult RunEventPack(CEventPackStore store, CEventPack pack, double threshold) =>
        CEventPackRunner.Run(store, pack, threshold,
            Session.DoScreenshot,
            (x, y) => Session.Adb.Touch(x, y), Thread.Sleep);
}
