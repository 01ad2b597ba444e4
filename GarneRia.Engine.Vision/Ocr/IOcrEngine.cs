using System.Drawing;

namespace GarneRia.Engine.Vision.Ocr
{
    /// <summary>How the engine lays out the picture it reads.</summary>
    public enum OcrPageMode
    {
        /// <summary>Finds every line of text; lines on one row are joined by spaces, rows by new lines.</summary>
        Auto,
        /// <summary>The picture holds one line of text: everything read is joined into it.</summary>
        SingleWord
    }

    /// <summary>Reads text from a picture.</summary>
    public interface IOcrEngine
    {
        /// <summary>
        /// The text of <paramref name="image"/> (indexed [x, y]). Only the characters of
        /// <paramref name="whitelist"/> are kept, white space aside; an empty whitelist keeps all.
        /// </summary>
        string Recognize(Color[,] image, string whitelist, OcrPageMode mode);
    }
}
