namespace SwBot.Core.Licensing;

/// <summary>
/// What is wrong with a nickname and password asked for a new account.
/// </summary>
public enum AccountProblem
{
    None,
    NicknameLength,
    NicknameCharacters,
    PasswordLength,
}

/// <summary>
/// The rules a new account's nickname and password keep, checked before asking the server.
/// </summary>
public static class NewAccountRules
{
    public const int MinNickname = 3;
    public const int MaxNickname = 20;
    public const int MinPassword = 6;
    public const int MaxPassword = 64;

    /// <summary>
    /// The nickname is taken trimmed: letters, digits, '_', '-' and '.'.
    /// </summary>
    public static AccountProblem Check(string nickname, string password)
    {
        var name = nickname?.Trim() ?? string.Empty;
        if (name.Length is < MinNickname or > MaxNickname)
            return AccountProblem.NicknameLength;
        if (!name.All(c => char.IsLetterOrDigit(c) || c is '_' or '-' or '.'))
            return AccountProblem.NicknameCharacters;
        if ((password?.Length ?? 0) is < MinPassword or > MaxPassword)
            return AccountProblem.PasswordLength;
        return AccountProblem.None;
    }

    public static string Describe(AccountProblem problem) => problem switch
    {
        AccountProblem.NicknameLength => $"The nickname must have {MinNickname} to {MaxNickname} characters.",
        AccountProblem.NicknameCharacters => "The nickname may have only letters, digits, '_', '-' and '.'.",
        AccountProblem.PasswordLength => $"The password must have {MinPassword} to {MaxPassword} characters.",
        _ => string.Empty,
    };
}
