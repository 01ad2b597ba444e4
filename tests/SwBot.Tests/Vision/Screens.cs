using OpenCvSharp;

namespace SwBot.Tests.Vision;

/// <summary>Draws 1280x720 screens with text on them, as the recognizers read them, into temporary files.</summary>
internal sealed class Screens : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("screens").FullName;

    /// <summary>A dark screen with each text drawn white at its place (the bottom-left of the text).</summary>
    public string Draw(params (string Text, int X, int Y)[] texts)
    {
        using var screen = new Mat(720, 1280, MatType.CV_8UC3, new Scalar(40, 30, 20));
        foreach (var (text, x, y) in texts)
            Cv2.PutText(screen, text, new Point(x, y), HersheyFonts.HersheySimplex, 1.2, Scalar.White, 2, LineTypes.AntiAlias);
        string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".png");
        screen.SaveImage(path);
        return path;
    }

    public string Folder => _folder;

    public void Dispose() => Directory.Delete(_folder, true);
}
