using OpenCvSharp;

namespace SwBot.Core.Profile;

/// <summary>
/// The picture of a member of <see cref="Enums.MatSamples"/>: its file relative to the image cache,
/// the score a find needs, and the part of the screen it is looked for in or the way it is matched.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SampleFileAttribute : Attribute
{
    public SampleFileAttribute(string file, double threshold)
    {
        File = file;
        Threshold = threshold;
    }

    public SampleFileAttribute(string file, double threshold, int x, int y, int width, int height) : this(file, threshold) =>
        Area = new Rect(x, y, width, height);

    public SampleFileAttribute(string file, double threshold, TemplateMatchModes mode) : this(file, threshold) => Mode = mode;

    public string File { get; }
    public double Threshold { get; }
    public Rect? Area { get; }
    public TemplateMatchModes? Mode { get; }
}
