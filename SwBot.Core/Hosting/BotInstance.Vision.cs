using SwBot.Core.Rewards;

namespace SwBot.Core.Hosting;

public partial class BotInstance
{
    /// <summary>
    /// The rune of the inventory on the last screenshot; null when there is none yet, IOException
    /// while it is being replaced.
    /// </summary>
    public InventoryRuneReading? ReadInventoryRune() => ScreenshotPath is string path ? InventoryRuneReading.Read(path) : null;
}
