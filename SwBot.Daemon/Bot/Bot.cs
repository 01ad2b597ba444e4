using SwBot.Core.Hosting;

namespace SwBot.Daemon;

/// <summary>
/// The bot the api works with: a <see cref="BotInstance"/> seen through <see cref="IBot"/>.
/// </summary>
public sealed class Bot(DeviceEntry device, Guid profileId) : BotInstance(device, profileId), IBot;
