using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Routine;

namespace SwBot.Daemon;

public partial interface IBot
{
    IFarmController Farm { get; }

    CMainSettings MainSettings { get; }
    CCheckOptions ArenaOptions { get; }
    CCheckOptions MagicShopOptions { get; }
    CSchedule Schedule { get; }
    CRoutine Routine { get; }

    bool SaveMainSettings();
    bool SaveArenaOptions();
    bool SaveMagicShopOptions();
    bool SaveSchedule();
    bool SaveRoutine();

    ScheduleInfo ReadSchedule();
    RoutineInfo ReadRoutine();
    BotStatusInfo ReadStatus();

    bool SetRoutineEnabled(EActionType kind, bool enabled);
    void ResetTimer(BotCheck check);
    void ExpireTimer(BotCheck check);
    void RestartRoutine(EActionType kind);
    void MakeRoutineDue(EActionType kind);
    void MarkRoutineDone(EActionType kind, bool done);

    void StopFarmWithWarning(string title, string message, string telegram);

    /// <summary>The text to send the Telegram bot to connect it.</summary>
    string TelegramRegisterCommand { get; }
}
