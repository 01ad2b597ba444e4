namespace SwBot.Daemon.Contracts;

/// <summary>
/// Solicitud de reconocimiento de la energía sobre una pantalla.
/// </summary>
public sealed record RecognizeEnergyRequest(EnergyScreen Screen);
