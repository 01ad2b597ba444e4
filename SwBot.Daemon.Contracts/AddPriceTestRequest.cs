/*
 * Request pairing a screenshot id and price screen with a price, which is nullable and so may be
 * absent.
 */
namespace SwBot.Daemon.Contracts;

public sealed record AddPriceTestRequest(
    string ScreenshotId,
    PriceScreen Screen,
    int? Price);
