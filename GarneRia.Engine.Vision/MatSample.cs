using OpenCvSharp;

namespace GarneRia.Engine.Vision
{
    /// <summary>
    /// A small picture looked for on a screenshot by OpenCV template matching, with the score a find
    /// needs and, optionally, the part of the screen it is looked for in.
    /// </summary>
    public sealed class MatSample
    {
        private readonly Lazy<Mat> _sample;

        public MatSample(string pathFile, double threshold, Rect? findingArea = null)
        {
            PathFile = pathFile;
            Threshold = threshold;
            FindingArea = findingArea;
            _sample = new Lazy<Mat>(() => Load(pathFile));
        }

        public string PathFile { get; }
        public double Threshold { get; }
        public Rect? FindingArea { get; }

        /// <summary>The picture as read from <see cref="PathFile"/>; IOException if it can not be read.</summary>
        public Mat OrgSample => _sample.Value;
        public int Width => OrgSample.Width;
        public int Height => OrgSample.Height;

        /// <summary>
        /// The best match score (0..1) of the sample on the screenshot at <paramref name="shot"/>, and in
        /// <paramref name="point"/> the centre of that match on the screen. A sample of one flat colour
        /// scores 0, since it would match anywhere.
        /// </summary>
        public double IdentifyPercent(string shot, ref Point point)
        {
            Mat sample = OrgSample;
            using Mat screen = Load(shot);
            return Match(screen, sample, FindingArea, ref point) ?? 0d;
        }

        /// <summary>
        /// The best match score (0..1) of <paramref name="sample"/> on <paramref name="screen"/>, inside
        /// <paramref name="findingArea"/> (clamped to the screen) when one is given, and in <paramref name="point"/>
        /// the centre of that match on the screen. Null, with the point left as it was, when the area is smaller
        /// than the sample or the sample is of one flat colour.
        /// </summary>
        public static double? Match(Mat screen, Mat sample, Rect? findingArea, ref Point point)
        {
            Rect area = findingArea is Rect r ? r.Intersect(new Rect(0, 0, screen.Width, screen.Height)) : new Rect(0, 0, screen.Width, screen.Height);
            if (area.Width < sample.Width || area.Height < sample.Height) return null;
            Cv2.MeanStdDev(sample, out _, out Scalar deviation);
            if (deviation.Val0 + deviation.Val1 + deviation.Val2 < 1e-3) return null;

            using Mat part = new Mat(screen, area);
            using Mat result = new Mat();
            Cv2.MatchTemplate(part, sample, result, TemplateMatchModes.CCoeffNormed);
            // A flat part of the screen divides by zero: such places score nothing.
            Cv2.PatchNaNs(result, 0);
            Cv2.MinMaxLoc(result, out _, out double best, out _, out Point location);
            point = new Point(area.X + location.X + sample.Width / 2, area.Y + location.Y + sample.Height / 2);
            return best;
        }

        /// <summary>The picture at <paramref name="path"/>, in colour; IOException if it can not be read.</summary>
        public static Mat Load(string path)
        {
            Mat mat = Cv2.ImRead(path, ImreadModes.Color);
            if (!mat.Empty()) return mat;
            mat.Dispose();
            throw new IOException($"The picture '{path}' can not be read.");
        }
    }
}
