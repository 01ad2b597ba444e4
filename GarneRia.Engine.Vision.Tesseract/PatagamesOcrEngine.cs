/*
 * Reads text from an in-memory grid of colours using Tesseract through the Patagames OcrApi
 * wrapper. Recognize maps the caller's page mode to a Tesseract segmentation mode and gets or
 * creates a worker for that whitelist and mode pair. It then turns the grid into a 32-bit ARGB
 * bitmap and asks the worker for the text. Each worker owns one initialised OcrApi behind a lock,
 * so different pairs can run in parallel while calls sharing a pair wait their turn.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using GarneRia.Engine.Vision.Ocr;
using Patagames.Ocr;
using Patagames.Ocr.Enums;

namespace GarneRia.Engine.Vision.Tesseract
{
    [SupportedOSPlatform("windows")]
    public sealed class PatagamesOcrEngine : IOcrEngine, IDisposable
    {
        private readonly string _tessDataPath;
        /// <summary>
        /// A worker's whitelist and mode are fixed when it is created, so each distinct pair gets
        /// its own cached worker.
        /// </summary>
        private readonly ConcurrentDictionary<(string whitelist, PageSegMode mode), OcrWorker> _workers = new();

        public PatagamesOcrEngine(string? tessDataPath = null)
        {
            _tessDataPath = string.IsNullOrEmpty(tessDataPath)
                ? Path.Combine(AppContext.BaseDirectory, "tessdata")
                : tessDataPath;
        }

        /// <summary>
        /// Runs before any OcrApi.Create, so the native engine path is set first; the DLL is looked
        /// up in x64 or x86 beside this assembly, matching the process bitness.
        /// </summary>
        static PatagamesOcrEngine()
        {
            string tesseractDllPath = System.Environment.Is64BitProcess
                ? @"x64\tesseract.dll"
                : @"x86\tesseract.dll";
            OcrApi.PathToEngine = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, tesseractDllPath);
        }

        public string Recognize(Color[,] image, string whitelist, OcrPageMode mode)
        {
            // Only SingleWord selects SingleLine; every other mode falls back to Auto.
            var psm = mode == OcrPageMode.SingleWord ? PageSegMode.SingleLine : PageSegMode.Auto;
            var worker = _workers.GetOrAdd((whitelist, psm), key => new OcrWorker(_tessDataPath, key.whitelist, key.mode));

            using Bitmap bitmap = ToBitmap(image);
            return worker.GetText(bitmap);
        }

        public void Dispose()
        {
            foreach (var w in _workers.Values)
            {
                w.Dispose();
            }
            // After clearing, a later Recognize builds fresh workers.
            _workers.Clear();
        }

        private static Bitmap ToBitmap(Color[,] image)
        {
            // The grid is indexed as image[x, y], so dimension 0 is the width.
            int width = image.GetLength(0);
            int height = image.GetLength(1);
            // Four bytes per pixel, so a 3×2 image needs 24 bytes and pixel (1,1) starts at
            // (1*3+1)*4 = 16.
            byte[] pixelData = new byte[width * height * 4];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = image[x, y];
                    // Format32bppArgb lays out each pixel in memory as B, G, R, A.
                    pixelData[(y * width + x) * 4 + 0] = c.B;
                    pixelData[(y * width + x) * 4 + 1] = c.G;
                    pixelData[(y * width + x) * 4 + 2] = c.R;
                    pixelData[(y * width + x) * 4 + 3] = c.A;
                }
            }

            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                bmp.PixelFormat);

            // One block copy works because each 32-bit row is exactly width*4 bytes.
            Marshal.Copy(pixelData, 0, bmpData.Scan0, pixelData.Length);
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        private sealed class OcrWorker : IDisposable
        {
            private readonly OcrApi _api;

            public OcrWorker(string tessDataPath, string whitelist, PageSegMode mode)
            {
                _api = OcrApi.Create();
                _api.Init(Languages.English, tessDataPath, OcrEngineMode.TesseractOnly, null, null, null, false);
                _api.SetVariable("tessedit_char_whitelist", whitelist, false);
                _api.SetVariable("tessedit_pageseg_mode", ((int)mode).ToString(), false);
                // Turning off adaptive learning keeps a result from depending on images this
                // worker read earlier.
                _api.SetVariable("classify_enable_learning", "0", false);
            }

            public string GetText(Bitmap bitmap)
            {
                lock (_api)
                {
                    return _api.GetTextFromImage(bitmap);
                }
            }

            public void Dispose()
            {
                // Taking the same lock makes disposal wait for any recognition still running on
                // this worker.
                lock (_api)
                {
                    _api.Dispose();
                }
            }
        }
    }
}
