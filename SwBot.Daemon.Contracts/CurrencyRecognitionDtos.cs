/*
 * Data records for currency recognition: a recognition result, a request to save a screenshot with
 * its labelled drops as a test case, and the reply to that request.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record RecognizeCurrencyDto(
    string Engine,
    long ElapsedMs,
    IReadOnlyList<CurrencyDropDto> Drops,
    string? ScreenshotId,
    IReadOnlyList<string> Types);

public sealed record AddCurrencyTestRequest(
    string ScreenshotId,
    IReadOnlyList<CurrencyDropDto> Drops);

public sealed record CurrencyTestAddedDto(
    string File,
    string Folder,
    int Count);
