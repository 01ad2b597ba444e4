/*
 * Converts the farm-control schedule model into the daemon's contract DTOs. The schedule's main
 * row is mapped with isMainFarm true, while its top-level rows and every child row under them are
 * mapped with false, so only the main row is checked for settings under the Main placement. Kinds
 * builds three lists of action kinds from the catalog. Row states are translated one value at a
 * time.
 */
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Daemon.Contracts;
using RowState = SwBot.Core.FarmControl.ScheduleRowState;
using RowStateDto = SwBot.Daemon.Contracts.ScheduleRowState;

namespace SwBot.Daemon;

internal static class ScheduleMapper
{
    public static ScheduleDto ToDto(ScheduleInfo schedule) =>
        new(
            ToDto(schedule.Main, true),
            schedule.Rows.Select(row => ToDto(row, false)).ToList(),
            schedule.IsManual);

    /// <summary>
    /// The three lists go to the DTO in this order: OfferedTypes(false), OfferedTypes(true), then
    /// MainActionTypes.
    /// </summary>
    public static ActionKindsDto Kinds() => new(
        KindsOf(ActionCatalog.OfferedTypes(false)),
        KindsOf(ActionCatalog.OfferedTypes(true)),
        KindsOf(ActionCatalog.MainActionTypes));

    private static IReadOnlyList<ActionKindDto> KindsOf(IEnumerable<EActionType> types) =>
        types.Select(type =>
        {
            CurrentFarmInfo farm = CurrentFarmInfo.From(SActionModelFactory.Create(type));

            return new ActionKindDto(
                type.ToString(),
                type.ToDisplayName(),
                farm is not null ? CurrentFarmMapper.ArtOf(farm.Kind, null) : FarmArt.Todo,
                ActionCatalog.IsManual(type));
        }).ToList();

    private static ScheduleRowDto ToDto(ScheduleRowInfo row, bool isMainFarm)
    {
        CurrentFarmInfo farm = row.Farm;
        // A DepositWonBid row shows its own name when that name has non-whitespace text. Every
        // other row, and a DepositWonBid row with a blank name, shows the kind's display name.
        string label = farm.Kind == EActionType.DepositWonBid && !string.IsNullOrWhiteSpace(row.Name) ? row.Name : farm.Kind.ToDisplayName();

        return new ScheduleRowDto(
            row.Id.ToString("N"),
            farm.Kind.ToString(),
            ActionSettings.SectionsOf(farm.Kind, isMainFarm ? ActionPlacement.Main : ActionPlacement.Child).Count > 0,
            CurrentFarmMapper.ArtOf(farm.Kind, farm.Place),
            label,
            farm.Place is null ? null : CurrentFarmMapper.EnglishName(farm.Place),
            farm.Stage,
            row.IsTurnedOn,
            (int)row.Start.TotalMinutes,
            (int)row.End.TotalMinutes,
            (int)row.Days,
            row.RepeatCount,
            row.RepeatDone,
            ToDto(row.State),
            row.Children.Select(child => ToDto(child, false)).ToList());
    }

    /// <summary>
    /// Any state not listed in the arms falls to Idle.
    /// </summary>
    private static RowStateDto ToDto(RowState state) => state switch
    {
        RowState.Waiting => RowStateDto.Waiting,
        RowState.Next => RowStateDto.Next,
        RowState.Active => RowStateDto.Active,
        RowState.Paused => RowStateDto.Paused,
        RowState.Done => RowStateDto.Done,
        RowState.Failed => RowStateDto.Failed,
        _ => RowStateDto.Idle,
    };
}
