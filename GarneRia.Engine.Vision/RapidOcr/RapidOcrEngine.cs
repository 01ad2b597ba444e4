/*
 * Reads text from an [x, y] colour array: the pixels are copied into a Skia bitmap, RapidOcr
 * detects text blocks, the blocks are grouped into rows by their vertical middles, and the rows
 * are joined, then flattened for SingleWord and filtered by the whitelist. The models load lazily,
 * once per full folder path, and the lock lets one read at a time use a shared instance.
 */
using System.Collections.Concurrent;
using System.Drawing;
using GarneRia.Engine.Vision.Ocr;
using RapidOcrNet;
using SkiaSharp;

namespace GarneRia.Engine.Vision.RapidOcr
{
    /// <summary>
    /// OCR over the RapidOcrNet package and the PP-OCR models it ships. The models are loaded once per
    /// folder and shared by every engine made for that folder; one read runs at a time.
    /// </summary>
    public sealed class RapidOcrEngine : IOcrEngine
    {
        /// <summary>
        /// Keyed by full path, so two spellings of one folder share models; the Lazy keeps a racing
        /// GetOrAdd from loading them twice.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<RapidOcrNet.RapidOcr>> Loaded = new();
        private readonly Lazy<RapidOcrNet.RapidOcr> _ocr;

        /// <param name="modelFolder">The folder of the model files; null for the package's models beside the program.</param>
        public RapidOcrEngine(string? modelFolder)
        {
            // With no folder given, the models are looked for under models/v5 beside the program.
            string folder = Path.GetFullPath(string.IsNullOrEmpty(modelFolder)
                ? Path.Combine(AppContext.BaseDirectory, "models", "v5")
                : modelFolder);
            _ocr = Loaded.GetOrAdd(folder, f => new Lazy<RapidOcrNet.RapidOcr>(() => Load(f)));
        }

        public string Recognize(Color[,] image, string whitelist, OcrPageMode mode)
        {
            using SKBitmap bitmap = ToBitmap(image);
            RapidOcrNet.RapidOcr ocr = _ocr.Value;
            string text;
            lock (ocr)
            {
                text = ReadPage(ocr, bitmap);
            }
            // Rows come back joined by new lines, so SingleWord turns them into spaces.
            if (mode == OcrPageMode.SingleWord) text = text.Replace('\n', ' ');
            // With an empty whitelist the text is returned untrimmed; otherwise white space
            // survives the filter and only the ends are trimmed.
            return string.IsNullOrEmpty(whitelist)
                ? text
                : new string(text.Where(c => char.IsWhiteSpace(c) || whitelist.Contains(c)).ToArray()).Trim();
        }

        /// <summary>Lines whose middles lie within the other's height form one row, read left to right.</summary>
        private static string ReadPage(RapidOcrNet.RapidOcr ocr, SKBitmap bitmap)
        {
            var blocks = ocr.Detect(bitmap, RapidOcrOptions.Default)
                .TextBlocks.Where(b => !string.IsNullOrWhiteSpace(b.Text))
                .Select(b => (b.Text, Top: b.BoxPoints.Min(p => p.Y), Bottom: b.BoxPoints.Max(p => p.Y), Left: b.BoxPoints.Min(p => p.X)))
                .OrderBy(b => b.Top + b.Bottom).ToList();
            var rows = new List<List<(string Text, int Top, int Bottom, int Left)>>();
            foreach (var block in blocks)
            {
                // A block opens a new row when its middle lies below the Bottom of the row's first
                // block: with a first block spanning 10..30, a middle of 23 joins it and a middle
                // of 40 starts a row.
                if (rows.Count == 0 || (block.Top + block.Bottom) / 2 > rows[^1][0].Bottom) rows.Add([]);
                rows[^1].Add(block);
            }
            return string.Join('\n', rows.Select(row => string.Join(' ', row.OrderBy(b => b.Left).Select(b => b.Text.Trim()))));
        }

        private static SKBitmap ToBitmap(Color[,] image)
        {
            // The array is [x, y], so dimension 0 is the width.
            int width = image.GetLength(0), height = image.GetLength(1);
            var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Opaque);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = image[x, y];
                    bitmap.SetPixel(x, y, new SKColor(c.R, c.G, c.B));
                }
            return bitmap;
        }

        private static RapidOcrNet.RapidOcr Load(string folder)
        {
            var ocr = new RapidOcrNet.RapidOcr();
            ocr.InitModels(Path.Combine(folder, "ch_PP-OCRv5_mobile_det.onnx"), Path.Combine(folder, "ch_PP-LCNet_x0_25_textline_ori_cls_mobile.onnx"),
                Path.Combine(folder, "latin_PP-OCRv5_rec_mobile_infer.onnx"), Path.Combine(folder, "ppocrv5_latin_dict.txt"), 0);
            return ocr;
        }
    }
}
