/*
 * Request body that carries the connection string of a device to add.
 */
namespace SwBot.Daemon.Contracts;

public sealed record AddDeviceRequest(string ConnectionString);
