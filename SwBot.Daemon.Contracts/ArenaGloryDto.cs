namespace SwBot.Daemon.Contracts;

/// <summary>Результат распознавания очков славы арены на снимке экрана.</summary>
public sealed record RecognizeArenaGloryDto(string Engine, long ElapsedMs, int Glory, string ScreenshotId);

/// <summary>Снимок с экрана для теста, в галерею.</summary>
public sealed record AddArenaGloryTestRequest(string ScreenshotId, int? Glory);

/// <summary>Результат добавления снимка для теста (куда сохранился).</summary>
public sealed record ArenaGloryTestAddedDto(string File, string Folder, int Count);
