namespace SwBot.Daemon.Contracts;

// A screen whose {Current}/{Cap} energy readout the daemon can recognize.
public enum EnergyScreen
{
    MainScreen,
    RepeatBattle,
    BattleEnd,
    RiftBattleEnd,
}
