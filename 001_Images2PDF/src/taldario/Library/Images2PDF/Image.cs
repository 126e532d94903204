using System.Drawing;
using System.Xml.Serialization;

namespace taldario.Images2PDF
{
    public enum PaperSize { Original, A1, A2, A3, A4, A5, A6, Letter }

    public enum PaperOrientation { Portrait, Landscape }

    public enum CutLines { No, Long, Short }

    /// <summary>
    /// The same names as PDFsharp's PdfPageLayout, which Convert maps them to.
    /// </summary>
    public enum PageLayout { SinglePage, OneColumn, TwoColumnLeft, TwoColumnRight, TwoPageLeft, TwoPageRight }

    /// <summary>
    /// The same names as PDFsharp's PdfPageMode, which Convert maps them to.
    /// </summary>
    public enum PageMode { UseNone, UseOutlines, UseThumbs, FullScreen, UseOC, UseAttachments }

    /// <summary>
    /// Page borders in millimetres.
    /// </summary>
    public class Borders
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    /// <summary>
    /// One page of the PDF: a frame of an image file with its page settings. A width, height or
    /// framesCount of 0 means unknown; Convert reads the image from its file in any case.
    /// </summary>
    public class Image
    {
        public string fileName;
        public int width;
        public int height;
        public int framesCount;
        public int frameIndex;

        public PaperSize paperSize = PaperSize.Original;
        public PaperOrientation paperOrientation = PaperOrientation.Portrait;
        public bool useBorders;
        public Borders borders = new Borders();
        public CutLines cutLines = CutLines.No;

        /// <summary>
        /// Clockwise rotation in degrees: 0, 90, 180 or 270.
        /// </summary>
        public int rotation;

        [XmlIgnore]
        public Color backgroundColor = Color.White;
    }
}
