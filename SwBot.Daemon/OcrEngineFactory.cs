using GarneRia.Engine.Vision.Ocr;
using GarneRia.Engine.Vision.RapidOcr;

namespace SwBot.Daemon;

/// <summary>
/// The OCR engines the daemon can reach into the running device's UI with.
///
/// One engine per platform today; the seam is here so that adding Android does not scatter the check
/// across the handlers that read screens.
/// </summary>
internal static class OcrEngineFactory
{
    /// <summary>
    /// Each call builds a new engine; nothing is cached here.
    /// </summary>
    public static IOcrEngine ForCurrentPlatform() => new RapidOcrEngine(null);
}
