namespace SwBot.Model.Enums;

/// <summary>The set of a rune; None heads a filter's list of sets and stands for no set.</summary>
public enum RuneType
{
    None = -1,
    Energy = 0, Guard, Swift, Blade, Rage, Focus, Endure, Fatal, Despair, Vampire,
    Violent, Nemesis, Will, Shield, Revenge, Destroy, Determination, Tolerance, Accuracy,
    Fight, Enhance, Seal, Intangible,
}
