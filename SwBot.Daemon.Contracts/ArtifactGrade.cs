namespace SwBot.Daemon.Contracts;

// An artifact filter's minimum grade: from grade X (Common = 1 .. Legend = 5) up; Discard keeps none.
public enum ArtifactGrade
{
    OneToTwo,

    TwoToThree,

    ThreeToFour,

    FourToFive,

    Discard,
}
