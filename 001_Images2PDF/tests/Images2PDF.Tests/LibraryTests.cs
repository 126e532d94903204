/*
 * Library tests for command-line parsing, the settings and list importer, image reading and the
 * PDF converter. Each runs on fresh files from the TestFiles helpers and is checked through the
 * PDF that PdfSharp reads back. The Converter and Page aliases keep taldario.Images2PDF.Convert
 * and Image apart from System.Convert and System.Drawing.Image. Page positions are compared as
 * text of the page content stream, where PDF y coordinates run up from the bottom edge, so the
 * exact number formatting is part of each expectation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using taldario.Images2PDF;
using taldario.Tools;
using Xunit;
using static Images2PDF.Tests.TestFiles;
using Converter = taldario.Images2PDF.Convert;
using Page = taldario.Images2PDF.Image;

namespace Images2PDF.Tests
{
    public class CommandLineParserTests
    {
        [Fact]
        public void SwitchesTakeTheValuesAfterThem()
        {
            // With both flags true, switches are folded to lower case and their values are
            // collected across repeats, so /I and /i fill one list. Words before any switch go
            // under the empty key, and a switch with no value maps to null.
            Dictionary<string, List<string>> parameters = CommandLineParser.ParseCommandLine(
                new[] { "first", "/I", "/tmp/a.jpg", "b.jpg", "/jr", "/i", "c.jpg", "/?" }, true, true);

            Assert.Equal(new[] { "first" }, parameters[""]);
            Assert.Equal(new[] { "/tmp/a.jpg", "b.jpg", "c.jpg" }, parameters["i"]);
            Assert.Null(parameters["jr"]);
            Assert.Null(parameters["?"]);
            // The keys are the empty key, i, jr and ?; there is no separate key for the upper-case
            // I.
            Assert.Equal(4, parameters.Count);
        }

        [Fact]
        public void CaseAndRepeatsFollowTheFlags()
        {
            // With both flags false, the case is kept and a repeated switch keeps only its last
            // value.
            Dictionary<string, List<string>> parameters = CommandLineParser.ParseCommandLine(new[] { "/E", "a.pdf", "/E", "b.pdf" }, false, false);

            Assert.Equal(new[] { "b.pdf" }, parameters["E"]);
            Assert.False(parameters.ContainsKey("e"));
        }
    }

    public class ImportTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own message list,
        /// importer and image folder.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly Import import = new Import();
        private readonly string folder = MakeImages();

        /// <summary>
        /// Collects the description of every import event, so tests can check how many were raised
        /// and what they said.
        /// </summary>
        public ImportTests()
        {
            import.importEventHandler += (sender, e) => messages.Add(e.Description);
        }

        [Fact]
        public void ReadmeSettingsExampleCarriesEverySetting()
        {
            // The README sits six levels above BinFolder. Its first xml code block holding an
            // Images2PDFSettings element is written out as a settings file, so the documented
            // example must load and carry every setting.
            string readme = File.ReadAllText(Path.Combine(BinFolder, "../../../../../../README.md"));
            File.WriteAllText(Path.Combine(folder, "s.xml"), Regex.Match(readme, "```xml\n(<\\?xml.*?<Images2PDFSettings>.*?)```", RegexOptions.Singleline).Groups[1].Value);

            Images2PDFSettings settings;
            Assert.True(import.LoadImages2PDFSettingsFromFile(Path.Combine(folder, "s.xml"), out settings));

            ImageSettings image = settings.Images2PDFSettingsData.ImportSettings.ImageSettings;
            PDFSettings pdf = settings.Images2PDFSettingsData.ExportSettings.PDFSettings;
            // Joined into one string so a mismatch shows every value at once; the colour is
            // compared as upper-case HTML.
            Assert.Equal("A4 Landscape True 10 10 10 10 Short 90 #C61010 True", string.Join(" ", image.paperSize, image.paperOrientation, image.useBorders,
                image.Borders.left, image.Borders.top, image.Borders.right, image.Borders.bottom, image.cutLines, image.rotation,
                ColorTranslator.ToHtml(image.backgroundColor).ToUpperInvariant(), settings.Images2PDFSettingsData.ImportSettings.ImportCommon.importImagesOnlyOnce));
            Assert.Equal("Holidays Me Photos sea beach 50 False True 50 TwoPageLeft FullScreen False", string.Join(" ", pdf.title, pdf.author, pdf.subject, pdf.keywords,
                pdf.jpegQualityFactor, pdf.jpegLeaveAsOriginal, pdf.reduceImageSize, pdf.reduceImageSizePercentage, pdf.pageLayout, pdf.pageMode,
                settings.Images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport));
        }

        [Fact]
        public void BadSettingsFileIsRefusedWithItsReason()
        {
            // The elements are left unclosed, so loading fails and exactly one message gives the
            // reason.
            File.WriteAllText(Path.Combine(folder, "s.xml"), "<Images2PDFSettings><Images2PDFSettingsData>");

            Images2PDFSettings settings;
            Assert.False(import.LoadImages2PDFSettingsFromFile(Path.Combine(folder, "s.xml"), out settings));
            Assert.Contains("could not be read", Assert.Single(messages));
        }

        [Fact]
        public void ListsNewerThanAskedAreRefused()
        {
            WriteList(folder, "a.jpg", "m.gif");
            // The list from WriteList yields a.jpg at frame 0 and m.gif at frame 2.
            List<Page> images = import.LoadImagesList(Path.Combine(folder, "l.images2pdf"), new Version(1, 0));
            Assert.Equal("a.jpg 0, m.gif 2", string.Join(", ", images.Select(image => image.fileName + " " + image.frameIndex)));

            File.WriteAllText(Path.Combine(folder, "n.images2pdf"), "<Images2PDF version=\"2.1\"><Image><fileName>a.jpg</fileName></Image></Images2PDF>");
            // A list written as version 2.1, newer than the 1.0 asked for, is refused with null
            // and a single message naming its version.
            Assert.Null(import.LoadImagesList(Path.Combine(folder, "n.images2pdf"), new Version(1, 0)));
            Assert.Contains("has the version 2.1", Assert.Single(messages));
        }
    }

    public class ImageReadingTests
    {
        [Fact]
        public void PalettedAnd24BitPcxAreRead()
        {
            string folder = MakeImages();
            // A 70 x 9 image whose last four columns differ, so pixels both near the start and
            // near the end of each line are checked.
            WritePcx(Path.Combine(folder, "p.pcx"), 70, 9, (x, y) => x < 66 ? Color.FromArgb(200, 10, 20) : Color.Yellow, true);

            int width, height, framesCount;
            Tools.GetImageProperties(Path.Combine(folder, "p.pcx"), out width, out height, out framesCount);
            Assert.Equal("70 9 1", width + " " + height + " " + framesCount);

            // Quality 100 keeps the recompressed JPEG close to the source colours; each PCX lands
            // on its own page and is decoded back from the PDF.
            string pdf = ConvertToPdf(new List<Page> { new Page { fileName = Path.Combine(folder, "p.pcx") }, new Page { fileName = Path.Combine(folder, "d.pcx") } }, new PDFSettings { jpegQualityFactor = 100 });
            using (PdfDocument document = ReadPdf(pdf))
            using (Bitmap paletted = Decode(Images(document)[0]))
            using (Bitmap truecolor = Decode(Images(document)[1]))
            {
                AssertNear(Color.FromArgb(200, 10, 20), paletted.GetPixel(30, 4));
                AssertNear(Color.Yellow, paletted.GetPixel(68, 4));
                // d.pcx comes from MakeImages, which puts red and blue at these points.
                AssertNear(Color.Red, truecolor.GetPixel(5, 10));
                AssertNear(Color.Blue, truecolor.GetPixel(25, 10));
            }
        }

        [Fact]
        public void FramesAreCountedAndBrokenFilesAreNoImages()
        {
            string folder = MakeImages();
            int width, height, framesCount;

            Tools.GetImageProperties(Path.Combine(folder, "m.gif"), out width, out height, out framesCount);
            Assert.Equal(3, framesCount);
            Tools.GetImageProperties(Path.Combine(folder, "m.tif"), out width, out height, out framesCount);
            Assert.Equal(2, framesCount);

            byte[] fourBit = File.ReadAllBytes(Path.Combine(folder, "d.pcx"));
            // Byte 3 holds the bits per pixel, and 4 is a depth PcxReader refuses, so this copy
            // must not count as an image; neither must a list file.
            fourBit[3] = 4;
            File.WriteAllBytes(Path.Combine(folder, "e.pcx"), fourBit);
            Assert.False(Tools.IsValidImage(Path.Combine(folder, "e.pcx")));
            Assert.False(Tools.IsValidImage(Path.Combine(folder, "l.images2pdf")));
        }

        private static void AssertNear(Color expected, Color actual)
        {
            // A summed channel difference below 30 allows for JPEG loss while still telling the
            // colours used apart.
            Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) < 30, expected + " != " + actual);
        }
    }

    public class ConvertTests
    {
        private readonly string folder = MakeImages();
        /// <summary>
        /// A new converter for each test, like the folder and the event list.
        /// </summary>
        private readonly Converter converter = new Converter();
        private readonly List<ProgressEventArgs> events = new List<ProgressEventArgs>();

        public ConvertTests()
        {
            // Keeps every progress event in order for the step assertions.
            converter.convertEventHandler += (sender, e) => events.Add(e);
        }

        /// <summary>
        /// a.jpg (40 x 30 pixels, 96 dpi) with 10 mm borders on every side, on the given paper.
        /// </summary>
        private Page A(PaperSize paperSize, PaperOrientation paperOrientation = PaperOrientation.Portrait, CutLines cutLines = CutLines.No)
        {
            return new Page { fileName = Path.Combine(folder, "a.jpg"), paperSize = paperSize, paperOrientation = paperOrientation, cutLines = cutLines,
                useBorders = true, borders = new Borders { left = 10, top = 10, right = 10, bottom = 10 } };
        }

        [Fact]
        public void ImageIsFittedAndCentredInsideTheBorders()
        {
            // Letter landscape is 279.4 x 215.9 mm, or 792 x 612 points. Original is 30 x 22.5
            // points plus 56.7 points of borders each way, giving 86.7 x 79.2.
            string pdf = ConvertToPdf(new List<Page> { A(PaperSize.A6), A(PaperSize.Letter, PaperOrientation.Landscape), A(PaperSize.Original) }, new PDFSettings(), converter);

            using (PdfDocument document = ReadPdf(pdf))
            {
                // 40 x 30 pixels at 96 dpi fill the width of A6 less 10 mm borders, centred from top to bottom.
                Assert.Equal("297.6x419.5", PageSize(document, 0));
                // The matrix places the image at 240.9449 x 180.7087 from 28.3465, 119.4094: the
                // scale is 8.03 from the width, and the space above and below is equal, so the
                // bottom-up y matches the top-down one.
                Assert.Contains("q 240.9449 0 0 180.7087 28.3465 119.4094 cm /I0 Do Q", PageContent(document, 0));
                Assert.Equal("792x612", PageSize(document, 1));
                Assert.Equal("86.7x79.2", PageSize(document, 2));
            }
            // One event comes before each of the three pages, then 3/3 before saving.
            Assert.Equal("0/3 1/3 2/3 3/3", string.Join(" ", events.Select(e => e.CurrentStep + "/" + e.MaxSteps)));
        }

        [Fact]
        public void LongCutLinesCrossThePageAndShortOnesStayInTheBorder()
        {
            string pdf = ConvertToPdf(new List<Page> { A(PaperSize.A6, cutLines: CutLines.Long), A(PaperSize.A6, cutLines: CutLines.Short) }, new PDFSettings());

            using (PdfDocument document = ReadPdf(pdf))
            {
                // At x = 28.3465, the image's left edge, the long line runs from the page top, y
                // 419.5276, down to 0; there are four strokes in all.
                Assert.Contains("28.3465 419.5276 m\n28.3465 0 l\nS", PageContent(document, 0));
                Assert.Equal(4, Regex.Matches(PageContent(document, 0), "\nS\n").Count);
                // The short lines stop at the image, running from the top down to 300.1181
                // (419.5276 - 119.4094) and from 119.4094 down to 0; there are eight strokes in
                // all.
                Assert.Contains("28.3465 419.5276 m\n28.3465 300.1181 l\nS\n28.3465 119.4094 m\n28.3465 0 l\nS", PageContent(document, 1));
                Assert.Equal(8, Regex.Matches(PageContent(document, 1), "\nS\n").Count);
            }
        }

        [Fact]
        public void SizesCountDistinctFilesAndTheWrittenPdf()
        {
            string pdf = ConvertToPdf(new List<Page> { A(PaperSize.A6), A(PaperSize.A5), new Page { fileName = Path.Combine(folder, "b.png") } }, new PDFSettings(), converter);

            // a.jpg is used twice but counted once.
            Assert.Equal(new FileInfo(Path.Combine(folder, "a.jpg")).Length + new FileInfo(Path.Combine(folder, "b.png")).Length, converter.importFilesSize);
            Assert.Equal(new FileInfo(pdf).Length, converter.exportFileSize);
        }

        [Fact]
        public void StoppedConvertingWritesNoFile()
        {
            // The flag is set before the call, so the first check in the loop stops the conversion
            // before any page is made.
            converter.stopConverting = true;

            string pdf = ConvertToPdf(new List<Page> { A(PaperSize.A6) }, new PDFSettings(), converter);

            Assert.Equal(-1, Assert.Single(events).CurrentStep);
            Assert.False(File.Exists(pdf));
        }

        [Fact]
        public void UnreadableImageIsReportedAndNoPdfLeft()
        {
            File.WriteAllText(Path.Combine(folder, "bad.png"), "no image");

            // The first page succeeds and the second entry fails, so the save is never reached.
            string pdf = ConvertToPdf(new List<Page> { A(PaperSize.A6), new Page { fileName = Path.Combine(folder, "bad.png") } }, new PDFSettings(), converter);

            Assert.Equal(-2, events.Last().CurrentStep);
            Assert.Contains("bad.png\" could not be converted", events.Last().Description);
            Assert.False(File.Exists(pdf));
        }
    }
}
