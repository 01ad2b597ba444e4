namespace SwBot.Daemon.Contracts;

/// <summary>Запрос на добавление образца шаблона; изображение закодировано в Base64.</summary>
public sealed record AddMatSampleRequest(
    string Name,
    string? Subfolder,
    double Threshold,
    string ImageBase64,
    MatSampleAreaDto? SearchArea = null);

/// <summary>Область поиска образца на экране.</summary>
public sealed record MatSampleAreaDto(int X, int Y, int Width, int Height);

/// <summary>Результат сохранения образца — куда легло.</summary>
public sealed record MatSampleAddedDto(string EnumName, string File);
