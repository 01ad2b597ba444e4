/*
 * Immutable record for one step of a run; X and Y are nullable, so a step may report neither.
 */
namespace SwBot.Daemon.Contracts;

public sealed record EventPackStepResultDto(
    int Index,
    string Name,
    string Status,
    double Score,
    int? X,
    int? Y,
    string Message,
    bool RewardTaken);
