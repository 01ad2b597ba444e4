/*
 * The price request carries only the screen, while the result adds an engine string, elapsed time
 * as a long, a non-nullable price and a screenshot id.
 */
namespace SwBot.Daemon.Contracts;

public sealed record RecognizePriceRequest(PriceScreen Screen);

public sealed record RecognizePriceDto(
    string Engine,
    long ElapsedMs,
    PriceScreen Screen,
    int Price,
    string ScreenshotId);
