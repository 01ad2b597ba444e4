/*
 * Immutable record for one reward drop, where rune and grind details are nullable and KeptBy and
 * the three price fields default to null.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record DropDto(
    RewardCategory Category,
    RewardItem Item,
    string Text,
    int Count,
    RuneDto? Rune,
    GrindGemDto? Grind,
    bool IsSold,
    int? Screen,
    IReadOnlyList<string>? KeptBy = null,
    int? SellPrice = null,
    int? PowerUpCost = null,
    int? BuyPrice = null);
