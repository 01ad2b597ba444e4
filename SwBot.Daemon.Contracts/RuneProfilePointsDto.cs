namespace SwBot.Daemon.Contracts;

/// <summary>One effective-point profile for a single rune, including the rune's best profile.</summary>
/// <param name="Profile">The profile these points are measured with.</param>
/// <param name="Percent">The rune's real value against <paramref name="IdealPoints"/>.</param>
/// <param name="MinimumPercent">The share the rune locks in as a floor.</param>
/// <param name="MaxProfile">The rune's best profile by percent.</param>
/// <param name="MaxPoints">Points against the best profile's own ideal.</param>
/// <param name="MaxIdealPoints">The best-profile ideal a 100% rune reaches.</param>
/// <param name="MaxPercent">The best-profile percentage.</param>
public sealed record RuneProfilePointsDto(
    string Profile,
    double Points,
    double IdealPoints,
    double Percent,
    double MinimumPercent,
    string MaxProfile,
    double MaxPoints,
    double MaxIdealPoints,
    double MaxPercent);
