/*
 * Turns an RTA monster book page into the API response, encoding every tile's PNG as Base64.
 * Priority and leader tiles carry their list position. Each snapshot tile carries the position of
 * the first priority tile it matches, or null.
 */
using SwBot.Core.Actions.Farm;
using SwBot.Core.Actions.Models;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>Сборка ответа «Картотека монстров РТА» из большой сетки PvP.</summary>
internal static class RtaMonstersMapper
{
    /// <summary>Разбор имени из URL; null — неизвестный вид боя.</summary>
    public static ERtaMode? ParseMode(string name) =>
        Enum.TryParse<ERtaMode>(name, ignoreCase: true, out var mode)
        && Enum.IsDefined(typeof(ERtaMode), mode)
        && !int.TryParse(name, out _)
            ? mode
            : null;

    public static RtaMonstersDto ToDto(ERtaMode mode, RtaMonsterBookPage page)
    {
        var chosen = page.Priority;
        var priority = chosen.Select((tile, index) => new RtaMonsterTileDto(
            tile.Id,
            Convert.ToBase64String(tile.Png),
            index)).ToList();

        // Плитка стоит в приоритете, если совпал id или тот же спрайт.
        var visible = page.Snapshot.Select(tile => new RtaMonsterTileDto(
            tile.Id,
            Convert.ToBase64String(tile.Png),
            PriorityIndexOf(tile, chosen))).ToList();

        return new RtaMonstersDto(
            mode.ToString(),
            page.TakenAtUtc is { } taken ? new DateTimeOffset(DateTime.SpecifyKind(taken, DateTimeKind.Utc)) : null,
            visible,
            priority,
            CRtaMonsterBook.MaxPriority,
            page.Leaders.Select((tile, index) => new RtaMonsterTileDto(tile.Id, Convert.ToBase64String(tile.Png), index)).ToList(),
            CRtaMonsterBook.MaxLeaders);
    }

    private static int? PriorityIndexOf(RtaMonsterTile tile, IReadOnlyList<RtaMonsterTile> chosen)
    {
        // The first match wins, and each miss on Id falls back to an image comparison.
        for (var i = 0; i < chosen.Count; i++)
        {
            if (chosen[i].Id == tile.Id || RtaMonsterMatcher.IsSameMonster(chosen[i].Png, tile.Png))
                return i;
        }

        return null;
    }
}
