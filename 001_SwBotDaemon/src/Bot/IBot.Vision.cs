using SwBot.Core.Rewards;

namespace SwBot.Daemon;

public partial interface IBot
{
    /// <summary>The rune of the inventory on the last screenshot; null when there is none yet.</summary>
    InventoryRuneReading? ReadInventoryRune();
}
