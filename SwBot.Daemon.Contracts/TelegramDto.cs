/*
 * Pairs a register command string with a bot URL for Telegram.
 */
namespace SwBot.Daemon.Contracts;

public sealed record TelegramDto(string RegisterCommand, string BotUrl);
