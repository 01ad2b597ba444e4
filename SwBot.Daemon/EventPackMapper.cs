/*
 * Converts event packs between the core model and the daemon's JSON DTOs in both directions, and
 * converts run results one way. Days travel as yyyy-MM-dd text under the invariant culture.
 * Missing strings become empty and a missing reward list becomes an empty list, so the core model
 * gets no nulls there.
 */
using System.Globalization;
using SwBot.Core.EventPacks;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// The mapping of an event pack to its JSON DTO of the daemon.
/// </summary>
internal static class EventPackMapper
{
    private const string DayFormat = "yyyy-MM-dd";

    /// <summary>
    /// The source is "server" when the store reports the id as coming from the server, and "local"
    /// otherwise; a null day stays null.
    /// </summary>
    public static EventPackDto ToDto(CEventPack pack, CEventPackStore store) => new(
        pack.Id,
        pack.Name,
        pack.ValidFrom?.ToString(DayFormat, CultureInfo.InvariantCulture),
        pack.ValidTo?.ToString(DayFormat, CultureInfo.InvariantCulture),
        ToDto(pack.EventCard),
        pack.OpenWaitMs,
        pack.Rewards.Select(ToDto).ToList(),
        store.IsFromServer(pack.Id) ? "server" : "local");

    private static EventPackTargetDto ToDto(CEventPackTarget target) =>
        new(target.Sample ?? string.Empty, target.ClickDx, target.ClickDy);

    public static CEventPack FromDto(EventPackDto dto)
    {
        return new CEventPack
        {
            Id = dto.Id ?? string.Empty,
            Name = dto.Name?.Trim() ?? string.Empty,
            ValidFrom = DayOf(dto.ValidFrom, "The first day"),
            ValidTo = DayOf(dto.ValidTo, "The last day"),
            EventCard = FromDto(dto.EventCard),
            OpenWaitMs = dto.OpenWaitMs,
            Rewards = (dto.Rewards ?? Array.Empty<EventPackTargetDto>()).Select(FromDto).ToList(),
        };
    }

    /// <summary>
    /// A null target DTO becomes a default target instead of failing.
    /// </summary>
    private static CEventPackTarget FromDto(EventPackTargetDto target) =>
        target is null
            ? new CEventPackTarget()
            : new CEventPackTarget { Sample = target.Sample ?? string.Empty, ClickDx = target.ClickDx, ClickDy = target.ClickDy };

    /// <summary>
    /// A run of a trigger to its JSON DTO.
    /// </summary>
    public static EventPackRunDto ToDto(CEventPackResult result) => new(
        result.Completed,
        result.Taps,
        result.Steps.Select(step => new EventPackStepResultDto(
            step.Index, step.Name ?? string.Empty, step.Status.ToString(), step.Score, step.X, step.Y,
            step.Message ?? string.Empty, step.RewardTaken)).ToList());

    /// <summary>
    /// Empty or whitespace text means no day. Any other text must match the format exactly, so a
    /// one-digit month or a slash form throws a FormatException naming the field.
    /// </summary>
    private static DateTime? DayOf(string? text, string what)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        if (!DateTime.TryParseExact(text, DayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
        {
            throw new FormatException($"{what} is a date like 2026-11-05.");
        }

        return day;
    }
}
