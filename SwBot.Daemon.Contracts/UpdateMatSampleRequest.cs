/*
 * Immutable record in which ImageBase64 defaults to null when a caller omits it.
 */
namespace SwBot.Daemon.Contracts;

public sealed record UpdateMatSampleRequest(
    double Threshold,
    MatSampleAreaDto? SearchArea,
    string? ImageBase64 = null);
