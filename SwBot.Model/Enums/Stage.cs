namespace SwBot.Model.Enums;

/// <summary>The stage of a dungeon a reward came from; None when the place has no stages.</summary>
public enum Stage
{
    None,
}
