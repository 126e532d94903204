/*
 * Runs the console programs named by Current and Earlier through the TestFiles helper Run, in a
 * fresh folder from MakeImages, and checks their console output and the PDF they write. Each
 * Theory runs the same arguments against both programs; where the two differ, the expected text or
 * setting is passed in along with the program. Facts cover what only Current offers. Page sizes
 * are compared as PageSize strings in points, so the pixel sizes of the MakeImages files decide
 * the expected numbers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using PdfSharp.Pdf;
using Xunit;
using static Images2PDF.Tests.TestFiles;

namespace Images2PDF.Tests
{
    /// <summary>
    /// The jobs of both console programs, run as a user runs them.
    /// </summary>
    public class ProgramTests
    {
        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void HelpScreen(string program)
        {
            // /? prints the syntax, with one line for each switch.
            string output = Run(program, MakeImages(), "/?");

            Assert.Contains("Syntax:", output);
            Assert.Contains("/ps       This parameter sets the paper size.", output);
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void NoParametersShowsIntroAndHint(string program)
        {
            // Run without any arguments, so nothing is converted.
            string output = Run(program, MakeImages());

            Assert.Contains("Console application of Images2PDF.", output);
            Assert.Contains("Use the parameter /? for more information.", output);
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void ConvertsEveryImageTypeAndFrame(string program)
        {
            string folder = MakeImages();

            // Patterns are resolved against the working folder, or against the given folder for
            // the gif. Multi-frame files yield a page per frame, giving 9 images from 6 files.
            string output = Run(program, folder, "/i", "*.jpg", "/i", "*.png", "/i", "*.bmp", "/i", "*.pcx", "/i", "*.tif", "/i", Path.Combine(folder, "*.gif"), "/e", "out.pdf");

            Assert.Contains("Found 9 image(s) in 6 file(s).", output);
            Assert.Contains("Finish", output);
            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                Assert.Equal(9, document.PageCount);
                // A JPEG is embedded as it is.
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "a.jpg")), Images(document)[0].Stream.Value);
                // a.jpg and b.png have no resolution (96 dpi), d.pcx has 72 dpi.
                Assert.Equal("30x22.5", PageSize(document, 0));
                // Page 1 is b.png: 20 x 10 pixels at 96 dpi give 15 x 7.5 points.
                Assert.Equal("15x7.5", PageSize(document, 1));
                // Page 3 is d.pcx: 30 x 20 pixels at 72 dpi give 30 x 20 points.
                Assert.Equal("30x20", PageSize(document, 3));
            }
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void PageSettings(string program)
        {
            string folder = MakeImages();

            // A4 landscape is 297 x 210 mm, which becomes 841.9 x 595.3 points whatever the
            // borders and cut lines.
            Run(program, folder, "/i", "a.jpg", "/e", "out.pdf", "/ps", "A4", "/po", "Landscape", "/bo", "10", "10", "10", "10", "/cu", "Long");

            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                Assert.Equal("841.9x595.3", PageSize(document, 0));
            }
        }

        [Fact]
        public void CurrentPageSettingsRotateAndColourTheBackground()
        {
            string folder = MakeImages();

            // /bo takes left, top, right and bottom in that order; /r 90 gives the image a quarter
            // turn.
            Run(Current, folder, "/i", "a.jpg", "/e", "out.pdf", "/r", "90", "/bo", "10", "0", "10", "0", "/bc", "#0000ff");

            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                // 30 x 40 pixels at 96 dpi and 10 mm on the left and on the right.
                Assert.Equal("79.2x30", PageSize(document, 0));
                // rg sets the RGB fill colour, here the blue background.
                Assert.Contains("0 0 1 rg", PageContent(document, 0));
                // The embedded image itself is turned to 30 x 40, rather than only being placed
                // turned.
                using (Bitmap bitmap = Decode(Images(document)[0])) Assert.Equal(new Size(30, 40), bitmap.Size);
            }
        }

        [Theory]
        [InlineData(Current, true)]
        [InlineData(Earlier, false)]
        public void PdfSettings(string program, bool layoutAndMode)
        {
            string folder = MakeImages();
            // /is 50 halves the pixels each way, and a size reduction alone makes Convert
            // recompress the JPEG instead of copying it.
            string[] args = { "/i", "a.jpg", "/e", "out.pdf", "/title", "T", "/author", "A", "/subject", "S", "/keywords", "K", "/jr", "/jq", "30", "/is", "50" };

            Run(program, folder, layoutAndMode ? args.Concat(new[] { "/pl", "TwoPageLeft", "/pm", "FullScreen" }).ToArray() : args);

            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                Assert.Equal("T A S K", string.Join(" ", document.Info.Title, document.Info.Author, document.Info.Subject, document.Info.Keywords));
                // Half the pixels at the same size on the page.
                Assert.Equal(20, Images(document)[0].Elements.GetInteger("/Width"));
                // The page still follows a.jpg's own 40 x 30 pixels at 96 dpi, because the size
                // comes from the source frame and not from the reduced bitmap.
                Assert.Equal("30x22.5", PageSize(document, 0));
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(folder, "a.jpg")), Images(document)[0].Stream.Value);
                // Earlier is given no /pl or /pm, so its PDF keeps SinglePage and UseNone.
                Assert.Equal(layoutAndMode ? PdfPageLayout.TwoPageLeft : PdfPageLayout.SinglePage, document.PageLayout);
                Assert.Equal(layoutAndMode ? PdfPageMode.FullScreen : PdfPageMode.UseNone, document.PageMode);
            }
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void SettingsFileWithOverridingSwitch(string program)
        {
            string folder = MakeImages();
            File.WriteAllText(Path.Combine(folder, "s.xml"), "<Images2PDFSettings><Images2PDFSettingsData><ImportSettings><ImageSettings><paperSize>A5</paperSize>"
                + "</ImageSettings></ImportSettings><ExportSettings><PDFSettings><title>File title</title><author>File author</author></PDFSettings>"
                + "</ExportSettings></Images2PDFSettingsData></Images2PDFSettings>");

            // The switch replaces the file's title, while the author and the A5 paper (419.5 x
            // 595.3 points) come from the file.
            Run(program, folder, "/s", "s.xml", "/i", "a.jpg", "/e", "out.pdf", "/title", "Switch title");

            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                Assert.Equal("Switch title / File author", document.Info.Title + " / " + document.Info.Author);
                Assert.Equal("419.5x595.3", PageSize(document, 0));
            }
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void ListFileAddsItsImages(string program)
        {
            string folder = MakeImages();
            // The list holds a.jpg and m.gif at its frame 2.
            WriteList(folder, "a.jpg", "m.gif");

            string output = Run(program, folder, "/i", "l.images2pdf", "/e", "out.pdf");

            Assert.Contains("Found 2 image(s) in 2 file(s).", output);
            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            using (Bitmap frame = Decode(Images(document)[1]))
            {
                // Frame 2 of m.gif is blue.
                Assert.True(frame.GetPixel(4, 3).B > 200 && frame.GetPixel(4, 3).R < 50);
            }
        }

        [Fact]
        public void ImportOnlyOnce()
        {
            string folder = MakeImages();

            // /io drops repeated entries: a.jpg once plus m.gif's three frames once, 4 pages.
            Run(Current, folder, "/i", "a.jpg", "/i", "a.jpg", "/i", "m.gif", "/i", "m.gif", "/e", "out.pdf", "/io");

            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf"))) Assert.Equal(4, document.PageCount);
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void VerboseLevels(string program)
        {
            string folder = MakeImages();

            // Verbose level 0 prints nothing yet still writes the PDF; level 2 prints a percentage
            // line for each step.
            Assert.Equal("", Run(program, folder, "/v", "0", "/i", "a.jpg", "/e", "quiet.pdf"));
            Assert.True(File.Exists(Path.Combine(folder, "quiet.pdf")));
            Assert.Contains("\n0%: Convert image \"a.jpg\"\n", Run(program, folder, "/v", "2", "/i", "a.jpg", "/e", "full.pdf"));
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void StartReaderOpensTheWrittenPdf(string program)
        {
            string folder = MakeImages();

            // /sr tries to open the PDF once it has been written; here that attempt fails, and the
            // output shows a Process.Start stack frame.
            string output = Run(program, folder, "/i", "a.jpg", "/e", "out.pdf", "/sr");

            // Mono refuses to open a document here, after the PDF has been written.
            Assert.True(File.Exists(Path.Combine(folder, "out.pdf")));
            Assert.Contains("Process.Start (System.String fileName)", output);
        }

        [Theory]
        [InlineData(Current, "Cancelled by user!")]
        [InlineData(Earlier, "Canceled by user!")]
        public void CtrlCCancelsConverting(string program, string message)
        {
            string folder = MakeImages();
            // Forty entries of a 1500 x 1500 picture keep the conversion busy long enough to
            // interrupt it.
            using (Bitmap bitmap = Filled(1500, 1500, Color.Gray)) bitmap.Save(Path.Combine(folder, "big.png"));
            string[] args = Enumerable.Repeat(new[] { "/i", "big.png" }, 40).SelectMany(pair => pair).ToArray();

            // Mono passes Ctrl+C on to the program only in a terminal, which script gives it.
            string command = "mono '" + Path.Combine(BinFolder, program) + "' /v 2 " + string.Join(" ", args) + " /e out.pdf";
            // script -qfec runs the command quietly in a pseudo-terminal, flushes output as it
            // comes and returns the command's exit code; its own log goes to /dev/null.
            using (System.Diagnostics.Process process = Start("script", folder, "-qfec \"" + command + "\" /dev/null"))
            {
                string output = "";
                int c;
                while (!output.Contains("Convert image") && (c = process.StandardOutput.Read()) >= 0) output += (char)c;
                // \x03 is the Ctrl+C character, which the terminal turns into an interrupt for the
                // program.
                process.StandardInput.Write("\x03");
                process.StandardInput.Flush();
                output += process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // Each program spells the message its own way; the missing Finish and the missing
                // PDF show the stop came before saving.
                Assert.Contains(message, output);
                Assert.DoesNotContain("Finish", output);
                Assert.False(File.Exists(Path.Combine(folder, "out.pdf")));
            }
        }

        [Theory]
        [InlineData(Current, "Not a valid parameter \"x\"!", "/x")]
        [InlineData(Earlier, "Not a valid parameter \"x\"!", "/x")]
        [InlineData(Current, "A value \"a.jpg\" without parameter is not permitted.", "a.jpg", "/e", "o.pdf")]
        [InlineData(Current, "The parameter \"e\" needs a value.", "/i", "a.jpg", "/e")]
        [InlineData(Earlier, "The parameter \"e\" can be used only once.", "/e", "a.pdf", "/e", "b.pdf")]
        [InlineData(Current, "The paper size \"B5\" is not permitted.", "/ps", "B5")]
        [InlineData(Earlier, "The paper size \"B5\" is not permitted.", "/ps", "B5")]
        [InlineData(Current, "The page mode \"Book\" is not permitted.", "/pm", "Book")]
        [InlineData(Current, "Permitted values for parameter \"r\" are 90, 180, 270.", "/r", "45")]
        [InlineData(Earlier, "The parameter \"bo\" accepts only number values. -> x", "/bo", "1", "x", "1", "1")]
        [InlineData(Current, "The parameter \"bo\" needs 4 values.", "/bo", "1", "1")]
        [InlineData(Current, "A value for parameter \"jr\" is not permitted.", "/jr", "1")]
        [InlineData(Current, "Permitted values for parameter \"is\" are greater than 0 and lower than 100.", "/i", "a.jpg", "/e", "o.pdf", "/is", "150")]
        [InlineData(Earlier, "The value for parameter \"jq\" must between 0 and 100.", "/i", "a.jpg", "/e", "o.pdf", "/jq", "x")]
        [InlineData(Earlier, "The value for parameter \"is\" must be greater than 0 and lower than 100.", "/i", "a.jpg", "/e", "o.pdf", "/is", "150")]
        [InlineData(Current, "Permitted values for parameter \"v\" are 0, 1, 2.", "/i", "a.jpg", "/e", "o.pdf", "/v", "x")]
        [InlineData(Current, "The file \"nope.jpg\" doesn't exist!", "/i", "nope.jpg", "/e", "o.pdf")]
        [InlineData(Earlier, "x.txt\" isn't a supported file type!", "/i", "x.txt", "/e", "o.pdf")]
        [InlineData(Current, "bad.jpg\" could not be recognized as an image.", "/i", "bad.jpg", "/e", "o.pdf")]
        [InlineData(Current, "The path \"nodir\" to the export file doesn't exist!", "/i", "a.jpg", "/e", "nodir\\o.pdf")]
        [InlineData(Earlier, "Not permitted char(2) in export file \"a?.pdf\"!", "/i", "a.jpg", "/e", "a?.pdf")]
        [InlineData(Current, "The settings file \"none.xml\" doesn't exist!", "/s", "none.xml")]
        [InlineData(Earlier, "Incorrect settings file \"bad.jpg\".", "/s", "bad.jpg")]
        [InlineData(Current, "Image gone.jpg from Images2PDF list l.images2pdf doesn't exist anymore!", "/i", "l.images2pdf", "/e", "o.pdf")]
        public void ErrorsAreReported(string program, string message, params string[] args)
        {
            // Fixtures for the cases: a .jpg that holds text, a text file, and a list whose first
            // entry does not exist.
            string folder = MakeImages();
            File.WriteAllText(Path.Combine(folder, "bad.jpg"), "no image");
            File.WriteAllText(Path.Combine(folder, "x.txt"), "text");
            WriteList(folder, "gone.jpg", "a.jpg");

            string output = Run(program, folder, args);

            Assert.Contains(message, output);
            // No case may leave o.pdf behind.
            Assert.False(File.Exists(Path.Combine(folder, "o.pdf")));
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void ExportFileInUse(string program)
        {
            string folder = MakeImages();
            // Console output and the working folder are process-wide, so both are redirected only
            // for the call and restored in finally, even when the program throws.
            StringWriter output = new StringWriter();
            TextWriter console = System.Console.Out;
            string workingFolder = Directory.GetCurrentDirectory();

            // Mono sees a file held open only within the same process, so the program runs here.
            using (new FileStream(Path.Combine(folder, "out.pdf"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                try
                {
                    Directory.SetCurrentDirectory(folder);
                    System.Console.SetOut(output);
                    // Calls the program's entry point on this thread with its arguments, while the
                    // surrounding using block keeps out.pdf open.
                    Assembly.LoadFrom(Path.Combine(BinFolder, program)).EntryPoint.Invoke(null, new object[] { new[] { "/i", "a.jpg", "/e", "out.pdf" } });
                }
                finally
                {
                    System.Console.SetOut(console);
                    Directory.SetCurrentDirectory(workingFolder);
                }
            }

            Assert.Contains("The export file \"out.pdf\" is in use!", output.ToString());
        }
    }
}
