namespace SwBot.Model.Enums;

/// <summary>
/// The grade of a rune, a grind or an artifact, ascending from Common (1) to Ancient, so a
/// minimum grade is a comparison. None (-1) is no grade: not read yet, or no minimum.
/// The GradeXToGradeY members and Discard are the minimum grades of an artifact filter: an
/// artifact passes from grade X (Common = 1 .. Legend = 5) up; Discard passes none.
/// </summary>
public enum Grade
{
    None = -1,
    Common = 1,
    Magic = 2,
    Rare = 3,
    Hero = 4,
    Legend = 5,
    Ancient = 6,
    Grade1ToGrade2 = 11,
    Grade2ToGrade3 = 12,
    Grade3ToGrade4 = 13,
    Grade4ToGrade5 = 14,
    Discard = 15,
}
