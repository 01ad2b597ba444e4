/*
 * Tests CRoutine's item states at a fixed UTC noon. Daily items stay done until the next game day
 * under GameDayRule.Events. Timed items stay scheduled after a restart until their wait ends or
 * they are made due. Check timers can be reset or expired. Every test builds its own CRoutine, so
 * no state is shared.
 */
using SwBot.Core.Actions;
using SwBot.Core.Routine;
using SwBot.Core.Settings;
using SwBot.Core.Stats;

namespace SwBot.Tests.Farm;

public sealed class RoutineTests
{
    private static readonly DateTime Now = new(2026, 12, 16, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Reads the whole routine at the given time and picks the item of the given kind.
    /// </summary>
    private static RoutineItemInfo Item(CRoutine routine, EActionType kind, DateTime now) =>
        routine.Read(GameDayRule.Events, now, null).Items.Single(item => item.Kind == kind);

    [Fact]
    public void ADailyThingIsDoneUntilTheNextGameDay()
    {
        var routine = new CRoutine();
        var today = DateOnly.FromDateTime(Now);
        Assert.Equal(RoutineState.Due, Item(routine, EActionType.Mission, Now).Status.State);

        // Marking Mission done at noon gives a done count of 1 and a next time of the following
        // midnight. A day later it reads Due with a count of 0.
        routine.MarkDone(EActionType.Mission, true, today);
        var done = Item(routine, EActionType.Mission, Now).Status;
        Assert.Equal((RoutineState.Done, 1, new DateTime(2026, 12, 17, 0, 0, 0)), (done.State, done.Done, done.NextAtUtc!.Value));
        Assert.Equal((RoutineState.Due, 0), (Item(routine, EActionType.Mission, Now.AddDays(1)).Status.State, Item(routine, EActionType.Mission, Now.AddDays(1)).Status.Done));

        // Marking it not done on the same day puts it back to Due with 0.
        routine.MarkDone(EActionType.Mission, false, today);
        Assert.Equal((RoutineState.Due, 0), (Item(routine, EActionType.Mission, Now).Status.State, Item(routine, EActionType.Mission, Now).Status.Done));

        // Recording a successful run marks the item done, just as MarkDone does.
        routine.Record(EActionType.Mission, true, Now, today);
        Assert.Equal(RoutineState.Done, Item(routine, EActionType.Mission, Now).Status.State);
    }

    [Fact]
    public void AThingOnATimerWaitsAfterARestartUntilMadeDue()
    {
        var routine = new CRoutine();
        // Restarting Mail at noon makes it Scheduled an hour later, with its next time at noon
        // plus 4 hours; at that time it reads Due.
        routine.Restart(EActionType.Mail, Now);
        var waiting = Item(routine, EActionType.Mail, Now.AddHours(1)).Status;
        Assert.Equal((RoutineState.Scheduled, Now.AddHours(4)), (waiting.State, waiting.NextAtUtc!.Value));
        Assert.Equal(RoutineState.Due, Item(routine, EActionType.Mail, Now.AddHours(4)).Status.State);

        // MakeDue cuts the wait short.
        routine.MakeDue(EActionType.Mail);
        Assert.Equal(RoutineState.Due, Item(routine, EActionType.Mail, Now.AddHours(1)).Status.State);

        // Cairos is not a routine item, so SetEnabled returns false; for Mail it returns true and
        // the item reads Off.
        Assert.False(routine.SetEnabled(EActionType.Cairos, false));
        Assert.True(routine.SetEnabled(EActionType.Mail, false));
        Assert.Equal((RoutineState.Off, false), (Item(routine, EActionType.Mail, Now).Status.State, Item(routine, EActionType.Mail, Now).IsTurnedOn));
    }

    [Fact]
    public void ChecksOnATimerAreResetOrExpired()
    {
        var routine = new CRoutine();
        routine.ResetTimer(BotCheck.Arena, Now);
        routine.ResetTimer(BotCheck.MagicShop, Now);
        routine.ExpireTimer(BotCheck.MagicShop);

        // Per the asserts, the first options, turned on with a 600 s period, go to MagicShop and
        // the second, turned off, go to Arena. MagicShop was expired, so it has no last time.
        // Arena keeps its reset time and the 3600 s period the second options did not change.
        var status = routine.Status(new CCheckOptions { PeriodSeconds = 600 }, new CCheckOptions { IsTurnOn = false });
        Assert.Equal(new(null, 600, true), status.MagicShop);
        Assert.Equal(new(Now, 3600, false), status.Arena);
    }
}
