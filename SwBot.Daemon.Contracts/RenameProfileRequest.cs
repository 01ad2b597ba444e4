/*
 * Carries the single new name used when renaming a profile.
 */
namespace SwBot.Daemon.Contracts;

public sealed record RenameProfileRequest(string Name);
