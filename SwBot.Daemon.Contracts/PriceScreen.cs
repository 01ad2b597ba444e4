namespace SwBot.Daemon.Contracts;

// A screen whose price readout the daemon can recognize. RuneDropSell is a drop popup's rune sell
// value; ShopBuy is a shop item's price.
public enum PriceScreen
{
    RuneDropSell,
    ShopBuy,
}
