using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Resultado del reconocimiento del lote de Batalla Repetida: cantidad de
/// rondas completadas, botín agregado y si es batalla perdida.
/// </summary>
public sealed record RecognizeRepeatBattleDto(
    string Engine,
    long ElapsedMs,
    int Done,
    IReadOnlyList<CurrencyDropDto> Currency,
    bool IsLostBattle,
    string? ScreenshotId,
    IReadOnlyList<string> Types);

/// <summary>
/// Solicitud para etiquetar y guardar una pantalla de repeat battle como
/// caso de prueba.
/// </summary>
public sealed record AddRepeatBattleTestRequest(
    string ScreenshotId,
    int Done,
    IReadOnlyList<CurrencyDropDto> Currency,
    bool IsLostBattle);

public sealed record RepeatBattleTestAddedDto(
    string File,
    string Folder,
    int Count);
