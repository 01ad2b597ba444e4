using RemotingData;
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Routine;
using SwBot.Core.Settings;
using SwBot.Core.Stats;
using SwBot.Model;

namespace SwBot.Core.Hosting;

/// <summary>The farm of the bot, and the settings, schedule and routine of its profile.</summary>
public partial class BotInstance
{
    private FarmController? _farm;

    public FarmController FarmController => LazyInitializer.EnsureInitialized(ref _farm, () => new FarmController(this));

    public IFarmController Farm => FarmController;

    public CMainSettings MainSettings => Part(() => Load<CMainSettings>(CMainSettings.DocumentName));
    public CCheckOptions ArenaOptions => Part(() => Load<CCheckOptions>(CCheckOptions.ArenaDocument));
    public CCheckOptions MagicShopOptions => Part(() => Load<CCheckOptions>(CCheckOptions.MagicShopDocument));
    public CSchedule Schedule => Part(() => CSchedule.Load(ProfileId));
    public CRoutine Routine => Part(() => CRoutine.Load(ProfileId));

    public bool SaveMainSettings() => Save(CMainSettings.DocumentName, MainSettings);
    public bool SaveArenaOptions() => Save(CCheckOptions.ArenaDocument, ArenaOptions);
    public bool SaveMagicShopOptions() => Save(CCheckOptions.MagicShopDocument, MagicShopOptions);
    public bool SaveSchedule() => Save(CSchedule.DocumentName, Schedule);
    public bool SaveRoutine() => Save(CRoutine.DocumentName, Routine);

    public ScheduleInfo ReadSchedule()
    {
        lock (Schedule)
            return Schedule.Read(DateTime.Now, FarmController.ActiveActionId, FarmController.FailedActionId);
    }

    public RoutineInfo ReadRoutine()
    {
        lock (Routine)
            return Routine.Read(GameDayRule.From(MainSettings), DateTime.UtcNow, FarmController.CurrentFarm?.Kind);
    }

    public BotStatusInfo ReadStatus() => Routine.Status(MagicShopOptions, ArenaOptions);

    /// <summary>False when the kind is no thing of the routine or the change could not be saved.</summary>
    public bool SetRoutineEnabled(EActionType kind, bool enabled)
    {
        lock (Routine)
            return Routine.SetEnabled(kind, enabled) && SaveRoutine();
    }

    public void ResetTimer(BotCheck check) => Change(routine => routine.ResetTimer(check, DateTime.UtcNow));
    public void ExpireTimer(BotCheck check) => Change(routine => routine.ExpireTimer(check));
    public void RestartRoutine(EActionType kind) => Change(routine => routine.Restart(kind, DateTime.UtcNow));
    public void MakeRoutineDue(EActionType kind) => Change(routine => routine.MakeDue(kind));

    public void MarkRoutineDone(EActionType kind, bool done) =>
        Change(routine => routine.MarkDone(kind, done, GameDayRule.From(MainSettings).DayOf(DateTimeOffset.UtcNow)));

    /// <summary>An action of a kind of the routine the farm ran counts for the routine too.</summary>
    public void RecordRoutine(EActionType kind, bool succeeded)
    {
        var now = DateTime.UtcNow;
        lock (Routine)
            if (Routine.Record(kind, succeeded, now, GameDayRule.From(MainSettings).DayOf(new DateTimeOffset(now))))
                SaveRoutine();
    }

    /// <summary>The account the bot works for; set by the host that takes the bot in.</summary>
    public CUser? User { get; set; }

    /// <summary>
    /// The text to send the Telegram bot to connect it to the account: the server's token for it;
    /// empty without an account.
    /// </summary>
    public string TelegramRegisterCommand => User is null ? string.Empty
        : Remoting.RemotingCore.User.GetTokenForTelegram(new User(User.Nickname, User.PasswordHash ?? string.Empty, User.HardwareId), User.HardwareId);

    /// <summary>Stops the farm, says why in the task log and sends the telegram text to the player's Telegram.</summary>
    public void StopFarmWithWarning(string title, string message, string telegram)
    {
        Log.Add(Log.NextActionId(), title, message, StepStatus.Warning);
        FarmController.Stop();
        try
        {
            if (TelegramRegisterCommand is { Length: > 0 } token)
                Remoting.RemotingCore.Communication.SendMessageToUser(token, telegram, false);
        }
        catch (Exception error)
        {
            GarneRia.Common.Log.Error(error, "The warning could not be sent to Telegram.");
        }
    }

    private void Change(Action<CRoutine> change)
    {
        lock (Routine)
        {
            change(Routine);
            SaveRoutine();
        }
    }

    private T Load<T>(string name) where T : class, new() => ProfileDocuments.Load<T>(ProfileId, name) ?? new T();

    private bool Save<T>(string name, T document)
    {
        try
        {
            ProfileDocuments.Save(ProfileId, name, document);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            GarneRia.Common.Log.Error(error, $"The {name} settings of {Device.Serial} could not be saved.");
            return false;
        }
    }
}
