/*
 * Record whose only nullable flag defaults to null, so callers may omit ListenOnNetwork.
 */
namespace SwBot.Daemon.Contracts;

public sealed record DaemonSettingsRequest(bool? ListenOnNetwork = null);
