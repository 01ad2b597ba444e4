/*
 * Exercises the vision engine directly on drawn screens. The RapidOcr engine reads a pixel array
 * copied from an OpenCV image. MatSample matching is tried with a present patch, an absent one, a
 * flat one, a restricted search area and missing files.
 */
using System.Drawing;
using GarneRia.Engine.Vision;
using GarneRia.Engine.Vision.Ocr;
using GarneRia.Engine.Vision.RapidOcr;
using OpenCvSharp;

namespace SwBot.Tests.Vision;

public class VisionTests
{
    [Fact]
    public void OcrReadsRowsInOrderOrOneLineAndKeepsOnlyTheWhitelist()
    {
        using var screens = new Screens();
        using Mat shot = Cv2.ImRead(screens.Draw(("Glory", 100, 100), ("25", 400, 100), ("Victory", 100, 200)));
        using Mat screen = new Mat(shot, new Rect(0, 0, 600, 250));
        // Indexed [x, y], so the width comes first; OpenCV stores pixels as blue, green, red,
        // hence Item2 becomes the red channel.
        var image = new System.Drawing.Color[600, 250];
        for (int y = 0; y < 250; y++)
            for (int x = 0; x < 600; x++)
            {
                Vec3b p = screen.At<Vec3b>(y, x);
                image[x, y] = System.Drawing.Color.FromArgb(p.Item2, p.Item1, p.Item0);
            }
        var engine = new RapidOcrEngine(null);

        // Words on one row are joined by spaces and rows by a newline, top to bottom.
        Assert.Equal("Glory 25\nVictory", engine.Recognize(image, "", OcrPageMode.Auto));
        // With a digits-only whitelist, only "25" is kept.
        Assert.Equal("25", engine.Recognize(image, "0123456789", OcrPageMode.Auto));
        // Single-word mode returns all the text on one line.
        Assert.Equal("Glory 25 Victory", engine.Recognize(image, "", OcrPageMode.SingleWord));
    }

    [Fact]
    public void MatSampleFindsAPresentSampleAndNotAnAbsentOrFlatOne()
    {
        using var screens = new Screens();
        string shot = screens.Draw(("Sell", 600, 400));
        // Copies a 60 by 30 patch whose top-left is (x, y) into a PNG in the screens folder and
        // returns its path.
        string Cut(string from, int x, int y)
        {
            using Mat source = Cv2.ImRead(from);
            string path = Path.Combine(screens.Folder, $"cut{x}{y}.png");
            new Mat(source, new Rect(x, y, 60, 30)).SaveImage(path);
            return path;
        }
        // "Sell" is drawn with its bottom-left at (600, 400), so the patch at (595, 375) covers
        // the start of the word, while the one at (10, 10) holds only background.
        string present = Cut(shot, 595, 375), flat = Cut(shot, 10, 10);
        string absent = Cut(screens.Draw(("Buy", 100, 100)), 95, 75);

        var point = default(OpenCvSharp.Point);
        Assert.Equal(1d, new MatSample(present, 0.9).IdentifyPercent(shot, ref point), 3);
        // The point is the centre of the matched patch: 595 + 30 = 625 and 375 + 15 = 390.
        Assert.Equal(new OpenCvSharp.Point(625, 390), point);
        Assert.True(new MatSample(absent, 0.9).IdentifyPercent(shot, ref point) < 0.9);
        // A patch of one flat colour scores 0 instead of matching the background everywhere.
        Assert.Equal(0d, new MatSample(flat, 0.9).IdentifyPercent(shot, ref point));
        // Searching only the 300 by 300 top-left area, which does not hold the text, scores about
        // 0 to one decimal place.
        Assert.Equal(0d, new MatSample(present, 0.9, new Rect(0, 0, 300, 300)).IdentifyPercent(shot, ref point), 1);
        // A missing screenshot and a missing sample file both throw IOException.
        Assert.Throws<IOException>(() => new MatSample(present, 0.9).IdentifyPercent(Path.Combine(screens.Folder, "none.png"), ref point));
        Assert.Throws<IOException>(() => new MatSample(Path.Combine(screens.Folder, "none.png"), 0.9).Width);
    }
}
