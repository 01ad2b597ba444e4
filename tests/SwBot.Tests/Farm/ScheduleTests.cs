/*
 * Tests how CSchedule chooses its first due row and labels each row, and how ActionSettings
 * refuses edits that don't fit. Rows are built by Row with times as minutes of the day from 0 to
 * 1440 and days as ScheduleDays flags. The fixed time is a Wednesday noon.
 */
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;

namespace SwBot.Tests.Farm;

public sealed class ScheduleTests
{
    // A Wednesday.
    private static readonly DateTime Noon = new(2026, 12, 16, 12, 0, 0);

    /// <summary>
    /// By default a row is turned on, runs all day on every day and has no repeat limit.
    /// </summary>
    private static CActionModel Row(EActionType kind = EActionType.Cairos, int start = 0, int end = 1440,
        ScheduleDays days = ScheduleDays.All, int? repeats = null, int done = 0, bool on = true) =>
        new() { Kind = kind, StartMinute = start, EndMinute = end, Days = days, RepeatCount = repeats, RepeatDone = done, IsTurnedOn = on };

    [Fact]
    public void TheFirstDueRowIsChosen()
    {
        // At Wednesday noon each row but the last is passed over. The first is off, the second has
        // not started, the third runs only on Monday and Tuesday, the fourth has done 2 of 2
        // repeats and the fifth is an empty compound. The sixth is a compound whose only child ran
        // from 11:00 up to noon.
        var off = Row(on: false);
        var later = Row(start: 13 * 60, end: 14 * 60);
        var otherDays = Row(days: ScheduleDays.Monday | ScheduleDays.Tuesday);
        var spent = Row(repeats: 2, done: 2);
        var emptyCompound = Row(EActionType.Compound);
        var compound = Row(EActionType.Compound);
        compound.Children.Add(Row(EActionType.Mail, start: 11 * 60, end: 12 * 60));
        // Starts at 22:00 and ends at 13:00, so it wraps past midnight and covers noon.
        var overMidnight = Row(start: 22 * 60, end: 13 * 60);
        var schedule = new CSchedule { Rows = [off, later, otherDays, spent, emptyCompound, compound, overMidnight] };

        // Noon does not count as inside the child's 11:00 to 12:00 window, so the wrapping row is
        // chosen. At 11:30 the compound comes first. At 14:30 no row is due. On Tuesday noon the
        // Monday and Tuesday row comes first.
        Assert.Same(overMidnight, schedule.FirstDue(Noon));
        Assert.Same(compound, schedule.FirstDue(Noon.AddMinutes(-30)));
        Assert.Null(schedule.FirstDue(Noon.AddHours(2.5)));
        Assert.Same(otherDays, schedule.FirstDue(Noon.AddDays(-1)));
    }

    [Fact]
    public void EachRowTellsWhereItStands()
    {
        var rows = new List<CActionModel> { Row(on: false), Row(start: 13 * 60), Row(repeats: 1, done: 1), Row(), Row(), Row() };
        var schedule = new CSchedule { Rows = rows };

        // At noon the rows read, in order: off is Idle, a start at 13:00 is Waiting, a spent row
        // is Done, the first due row is Next and the later due rows are Paused.
        Assert.Equal([ScheduleRowState.Idle, ScheduleRowState.Waiting, ScheduleRowState.Done, ScheduleRowState.Next, ScheduleRowState.Paused, ScheduleRowState.Paused],
            schedule.Read(Noon, null, null).Rows.Select(row => row.State));
        // The second argument marks the active row and the third the failed one. The main row
        // stays Idle.
        var running = schedule.Read(Noon, rows[4].Id, rows[5].Id);
        Assert.Equal([ScheduleRowState.Paused, ScheduleRowState.Active, ScheduleRowState.Failed], running.Rows.Skip(3).Select(row => row.State));
        Assert.Equal(ScheduleRowState.Idle, running.Main.State);
    }

    [Fact]
    public void ActionSettingsChangeOnlyWhenTheyFit()
    {
        var action = SActionModelFactory.Create(EActionType.Cairos);
        var document = ActionSettings.Export(action, ActionPlacement.Child);

        // The exported document is edited as text. Giant becomes Dragon and the repeat count is
        // set to 3, which Apply accepts.
        ActionSettings.Apply(action, document.Replace("\"Giant\",\"stage\"", "\"Dragon\",\"stage\"").Replace("\"repeatCount\":null", "\"repeatCount\":3"), ActionPlacement.Child);
        Assert.Equal(("Dragon", 3), (action.Location, action.RepeatCount));

        // A Hall location, an end minute past 1440 and a changed kind are each refused with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => ActionSettings.Apply(action, document.Replace("\"Giant\",\"stage\"", "\"Hall_Fire\",\"stage\""), ActionPlacement.Child));
        Assert.Throws<ArgumentException>(() => ActionSettings.Apply(action, document.Replace("\"endMinute\":1440", "\"endMinute\":1441"), ActionPlacement.Child));
        Assert.Throws<ArgumentException>(() => ActionSettings.Apply(action, document.Replace("\"Cairos\"", "\"Hall\""), ActionPlacement.Child));
        // The refused edits left the action as the accepted one set it.
        Assert.Equal(("Dragon", 3, 1440), (action.Location, action.RepeatCount, action.EndMinute));
    }
}
