using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Images2PDF.Tests
{
    /// <summary>
    /// Makes test images in a new folder, runs the built programs under mono and reads PDFs back.
    /// </summary>
    public static class TestFiles
    {
        public const string Current = "Images2PDFC.exe";
        public const string Earlier = "Images2PDF.Console.exe";

        public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A new folder with a.jpg (40x30, no resolution), b.png (20x10), c.bmp, d.pcx
        /// (24-bit, 72 dpi), m.gif (3 frames) and m.tif (2 frames).
        /// </summary>
        public static string MakeImages()
        {
            string folder = Path.Combine(Path.GetTempPath(), "i2p-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            using (Bitmap bitmap = Filled(40, 30, Color.Red)) bitmap.Save(Path.Combine(folder, "a.jpg"), ImageFormat.Jpeg);
            using (Bitmap bitmap = Filled(20, 10, Color.Blue)) bitmap.Save(Path.Combine(folder, "b.png"), ImageFormat.Png);
            using (Bitmap bitmap = Filled(16, 16, Color.Green)) bitmap.Save(Path.Combine(folder, "c.bmp"), ImageFormat.Bmp);
            WritePcx(Path.Combine(folder, "d.pcx"), 30, 20, (x, y) => x < 15 ? Color.Red : Color.Blue, false);
            File.Copy(Path.Combine(BinFolder, "Data", "m.gif"), Path.Combine(folder, "m.gif"));
            File.Copy(Path.Combine(BinFolder, "Data", "m.tif"), Path.Combine(folder, "m.tif"));

            return folder;
        }

        public static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// Writes a run-length encoded PCX at 72 dpi: 8-bit with a palette, or 24-bit in three planes.
        /// </summary>
        public static void WritePcx(string path, int width, int height, Func<int, int, Color> pixel, bool paletted)
        {
            int bytesPerLine = (width + 1) / 2 * 2;
            List<Color> palette = new List<Color>();
            List<byte> data = new List<byte>(new byte[128]);
            data[0] = 0x0A; data[1] = 5; data[2] = 1; data[3] = 8;
            data[8] = (byte)(width - 1); data[10] = (byte)(height - 1); data[12] = 72; data[14] = 72;
            data[65] = (byte)(paletted ? 1 : 3); data[66] = (byte)bytesPerLine; data[68] = 1;

            for (int y = 0; y < height; y++)
            {
                for (int plane = 0; plane < (paletted ? 1 : 3); plane++)
                {
                    byte[] line = new byte[bytesPerLine];
                    for (int x = 0; x < width; x++)
                    {
                        Color color = pixel(x, y);
                        if (paletted && !palette.Contains(color)) palette.Add(color);
                        line[x] = paletted ? (byte)palette.IndexOf(color) : new[] { color.R, color.G, color.B }[plane];
                    }
                    for (int x = 0; x < bytesPerLine; )
                    {
                        int count = 1;
                        while (x + count < bytesPerLine && count < 63 && line[x + count] == line[x]) count++;
                        if (count > 1 || line[x] >= 0xC0) data.Add((byte)(0xC0 | count));
                        data.Add(line[x]);
                        x += count;
                    }
                }
            }

            if (paletted)
            {
                data.Add(0x0C);
                for (int i = 0; i < 256; i++)
                {
                    Color color = i < palette.Count ? palette[i] : Color.Black;
                    data.AddRange(new[] { color.R, color.G, color.B });
                }
            }

            File.WriteAllBytes(path, data.ToArray());
        }

        /// <summary>
        /// Writes l.images2pdf naming the files; m.gif stands for its frame 2.
        /// </summary>
        public static void WriteList(string folder, params string[] files)
        {
            File.WriteAllText(Path.Combine(folder, "l.images2pdf"), "<Images2PDF version=\"1.0\">" + string.Concat(files.Select(file =>
                "<Image><fileName>" + file + "</fileName>" + (file == "m.gif" ? "<framesCount>3</framesCount><frameIndex>2</frameIndex>" : "") + "</Image>")) + "</Images2PDF>");
        }

        /// <summary>
        /// Runs a program in the folder and returns all it printed, standard error too.
        /// </summary>
        public static string Run(string program, string folder, params string[] args)
        {
            using (Process process = Start("mono", folder, "\"" + Path.Combine(BinFolder, program) + "\" " + Quote(args)))
            {
                string errors = null;
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errors += e.Data + "\n"; };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + errors;
            }
        }

        public static string Quote(string[] args)
        {
            return string.Join(" ", args.Select(arg => "\"" + arg + "\""));
        }

        public static Process Start(string fileName, string folder, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // As the README's start commands: export paths may use backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>
        /// The content stream of a page as text.
        /// </summary>
        public static string PageContent(PdfDocument document, int index)
        {
            return string.Concat(document.Pages[index].Contents.Elements.Select(item => System.Text.Encoding.ASCII.GetString(((PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)item).Value).Stream.UnfilteredValue)));
        }

        public static PdfDocument ReadPdf(string path)
        {
            return PdfReader.Open(path, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// Converts the images with the library into lib.pdf beside the first one.
        /// </summary>
        public static string ConvertToPdf(List<taldario.Images2PDF.Image> images, taldario.Images2PDF.PDFSettings settings, taldario.Images2PDF.Convert converter = null)
        {
            string pdf = Path.Combine(Path.GetDirectoryName(images[0].fileName), "lib.pdf");
            (converter ?? new taldario.Images2PDF.Convert()).ConvertImages2PDF(images, settings, pdf);
            return pdf;
        }

        /// <summary>
        /// Width x height of a page in points, rounded to 0.1.
        /// </summary>
        public static string PageSize(PdfDocument document, int index)
        {
            return Math.Round(document.Pages[index].Width.Point, 1) + "x" + Math.Round(document.Pages[index].Height.Point, 1);
        }

        /// <summary>
        /// The image objects of a PDF, in the order they were written.
        /// </summary>
        public static List<PdfDictionary> Images(PdfDocument document)
        {
            return document.Internals.GetAllObjects().OfType<PdfDictionary>()
                .Where(item => item.Elements.GetName("/Subtype") == "/Image")
                .OrderBy(item => item.Reference.ObjectNumber).ToList();
        }

        /// <summary>
        /// Decodes an embedded JPEG image.
        /// </summary>
        public static Bitmap Decode(PdfDictionary image)
        {
            return new Bitmap(new MemoryStream(image.Stream.Value));
        }
    }
}
