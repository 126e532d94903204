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
            string output = Run(program, MakeImages(), "/?");

            Assert.Contains("Syntax:", output);
            Assert.Contains("/ps       This parameter sets the paper size.", output);
        }

        [Theory]
        [InlineData(Current)]
        [InlineData(Earlier)]
        public void NoParametersShowsIntroAndHint(string program)
        {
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

            string output = Run(program, folder, "/i", "*.jpg", "/i", "*.png", "/i", "*.bmp", "/i", "*.pcx", "/i", "*.tif", "/i", Path.Combine(folder, "*.gif"), "/e", "out.pdf");

            Assert.Contains("Found 9 image(s) in 6 file(s).", output);
            Assert.Contains("Finish", output);
            using (PdfDocument document = ReadPdf(Path.Combine(folder, "out.pdf")))
            {
                Assert.Equal(9, document.PageCount);
                // a.jpg and b.png have no resolution (96 dpi), d.pcx has 72 dpi.
                Assert.Equal("30x22.5", PageSize(document, 0));
                Assert.Equal("15x7.5", PageSize(document, 1));
                Assert.Equal("30x20", PageSize(document, 3));
            }
        }
    }
}
