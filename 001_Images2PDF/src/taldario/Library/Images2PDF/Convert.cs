/*
 * Turns a list of image frames into a PDF with PdfSharp, one page per entry, and reports progress
 * through convertEventHandler. ConvertImages2PDF sums the sizes of the distinct source files and
 * copies the metadata and view settings into a new document. It then calls AddPage for each entry
 * in order, checking stopConverting before each one and once more before saving. AddPage sizes the
 * page in points from the frame's resolution, the borders and the paper, embeds either the
 * original JPEG bytes or a JPEG from Recompress, and draws the background, the fitted image and
 * the cut lines. A stop or failure ends the call with an event and without writing the PDF; only a
 * completed save sets exportFileSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using taldario.Tools;

namespace taldario.Images2PDF
{
    /// <summary>
    /// Writes a list of images into one PDF file, a page for each image frame.
    /// </summary>
    public class Convert
    {
        /// <summary>
        /// Format strings for the progress descriptions; {0} is the image or PDF path, {1} the
        /// one-based frame number or the exception message.
        /// </summary>
        private const string convertImageMessage = "Convert image \"{0}\"";
        private const string convertFrameMessage = "Convert image \"{0}\" ({1})";
        private const string saveMessage = "Save PDF file \"{0}\"";
        private const string imageErrorMessage = "The image \"{0}\" could not be converted: {1}";
        private const string saveErrorMessage = "The PDF file \"{0}\" could not be written: {1}";

        /// <summary>
        /// Portrait paper sizes in millimetres (width, height).
        /// </summary>
        private static readonly Dictionary<PaperSize, double[]> paperSizes = new Dictionary<PaperSize, double[]>
        {
            { PaperSize.A1, new double[] { 594, 841 } },
            { PaperSize.A2, new double[] { 420, 594 } },
            { PaperSize.A3, new double[] { 297, 420 } },
            { PaperSize.A4, new double[] { 210, 297 } },
            { PaperSize.A5, new double[] { 148, 210 } },
            { PaperSize.A6, new double[] { 105, 148 } },
            { PaperSize.Letter, new double[] { 215.9, 279.4 } }
        };

        /// <summary>
        /// Set to true, from another thread too, to stop converting: no file is written then.
        /// </summary>
        public bool stopConverting = false;

        /// <summary>
        /// Bytes of the distinct image files of the last conversion.
        /// </summary>
        public long importFilesSize;

        /// <summary>
        /// Bytes of the PDF file written by the last conversion, 0 when none was written.
        /// </summary>
        public long exportFileSize;

        /// <summary>
        /// Step i of n for each image and step n of n for saving; -1 when stopped, -2 for an error.
        /// </summary>
        public event EventHandler<ProgressEventArgs> convertEventHandler;

        /// <summary>
        /// Events come as 0/n up to (n-1)/n, then n/n before saving, or the call ends early after a
        /// single -1 or -2 event. stopConverting is never cleared here, so a converter left stopped
        /// stops again at once on its next call, before any page.
        /// </summary>
        public void ConvertImages2PDF(List<Image> images, PDFSettings pdfSettings, string exportFile)
        {
            // Reset first so a stopped or failed call never shows the sizes of an earlier one.
            importFilesSize = 0;
            exportFileSize = 0;

            // Full paths, so "a.jpg" and "./a.jpg" count as one file, and the several frame
            // entries of one multi-frame file count only once.
            HashSet<string> files = new HashSet<string>();

            foreach (Image image in images)
            {
                // Add runs first, so a path is remembered even when its file is missing, and a
                // missing file adds nothing to the sum. Example: a.jpg, a.jpg, b.png add the sizes
                // of a.jpg and b.png once each.
                if (files.Add(Path.GetFullPath(image.fileName)) && File.Exists(image.fileName))
                    importFilesSize += new FileInfo(image.fileName).Length;
            }

            // Disposed on every return, including the stop and error paths that never save it.
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = pdfSettings.title;
                document.Info.Author = pdfSettings.author;
                document.Info.Subject = pdfSettings.subject;
                document.Info.Keywords = pdfSettings.keywords;
                // The settings' enum names must match PdfSharp's PdfPageLayout and PdfPageMode
                // names; this parsing is outside any try, so a name they lack throws to the caller
                // instead of raising a -2 event.
                document.PageLayout = (PdfPageLayout)Enum.Parse(typeof(PdfPageLayout), pdfSettings.pageLayout.ToString());
                document.PageMode = (PdfPageMode)Enum.Parse(typeof(PdfPageMode), pdfSettings.pageMode.ToString());

                for (int i = 0; i < images.Count; i++)
                {
                    // Checked before each page, so a flag set during AddPage takes effect at the
                    // next entry; with the flag already set, -1 is the only event and no page is
                    // built.
                    if (stopConverting)
                    {
                        OnConvertEvent(-1, 0, "");

                        return;
                    }

                    Image image = images[i];

                    // Multi-frame entries name their frame one-based, so frameIndex 2 shows as
                    // (3).
                    if (image.framesCount > 1)
                        OnConvertEvent(i, images.Count, String.Format(convertFrameMessage, image.fileName, image.frameIndex + 1));
                    else
                        OnConvertEvent(i, images.Count, String.Format(convertImageMessage, image.fileName));

                    try
                    {
                        // Any exception from loading, recompressing or drawing ends the whole
                        // conversion; the pages made so far are dropped with the document.
                        AddPage(document, image, pdfSettings);
                    }
                    catch (Exception ex)
                    {
                        OnConvertEvent(-2, 0, String.Format(imageErrorMessage, image.fileName, ex.Message));

                        return;
                    }
                }

                // Catches a stop requested while the last page was being added, before the export
                // file is created or truncated.
                if (stopConverting)
                {
                    OnConvertEvent(-1, 0, "");

                    return;
                }

                // Step n of n; the save itself reports no finer progress.
                OnConvertEvent(images.Count, images.Count, String.Format(saveMessage, exportFile));

                FileStream stream;

                try
                {
                    // FileMode.Create truncates an existing file. If opening fails, nothing has
                    // been written and the file is left as it was.
                    stream = new FileStream(exportFile, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception ex)
                {
                    OnConvertEvent(-2, 0, String.Format(saveErrorMessage, exportFile, ex.Message));

                    return;
                }

                try
                {
                    // The stream is disposed before the catch below runs, so File.Delete can
                    // remove the file it was writing into.
                    using (stream)
                    {
                        document.Save(stream);

                        // Read after Save and before disposal, giving the number of bytes written;
                        // every early return leaves it at 0.
                        exportFileSize = stream.Length;
                    }
                }
                catch (Exception ex)
                {
                    // No half-written PDF is left behind.
                    File.Delete(exportFile);

                    OnConvertEvent(-2, 0, String.Format(saveErrorMessage, exportFile, ex.Message));

                    return;
                }
            }
        }

        /// <summary>
        /// Adds the page of one image frame: the paper (or the image's own size with Original),
        /// filled with the background colour, and the image fitted into it less the borders.
        /// </summary>
        private static void AddPage(PdfDocument document, Image image, PDFSettings pdfSettings)
        {
            // Loaded for each page, so a file used by several entries is read again for each of
            // them.
            using (System.Drawing.Image source = Tools.LoadImage(image.fileName))
            {
                // Frame 0 is the active one after loading, so only later frames need selecting;
                // Tools.FrameDimension supplies the dimension the index counts in.
                if (image.frameIndex > 0) source.SelectActiveFrame(Tools.FrameDimension(source), image.frameIndex);

                // The image's own size in points, at its resolution or 96 dpi where it has none.
                double imageWidth = source.Width * 72.0 / (source.HorizontalResolution > 0 ? source.HorizontalResolution : 96);
                // Example: 40 x 30 pixels with no resolution give 40 * 72 / 96 = 30 by 22.5
                // points; at 72 dpi pixels and points are equal.
                double imageHeight = source.Height * 72.0 / (source.VerticalResolution > 0 ? source.VerticalResolution : 96);

                // A quarter turn swaps the width and height on the page; 180 keeps them.
                if (image.rotation == 90 || image.rotation == 270)
                {
                    double width = imageWidth;
                    imageWidth = imageHeight;
                    imageHeight = width;
                }

                MemoryStream jpeg;

                // The original bytes are embedded unchanged only when nothing would alter them: a
                // JPEG, leave-as-original set, no rotation (180 also counts as rotation) and no
                // size reduction. Every other case goes through Recompress.
                if (source.RawFormat.Equals(ImageFormat.Jpeg) && pdfSettings.jpegLeaveAsOriginal && image.rotation == 0 && !pdfSettings.reduceImageSize)
                    jpeg = new MemoryStream(File.ReadAllBytes(image.fileName));
                else
                    jpeg = Recompress(source, image, pdfSettings);

                // Borders stay 0 when useBorders is off, whatever image.borders holds.
                double borderLeft = 0, borderTop = 0, borderRight = 0, borderBottom = 0;

                if (image.useBorders)
                {
                    borderLeft = MillimetresToPoints(image.borders.left);
                    borderTop = MillimetresToPoints(image.borders.top);
                    borderRight = MillimetresToPoints(image.borders.right);
                    borderBottom = MillimetresToPoints(image.borders.bottom);
                }

                // With PaperSize.Original the page is the image plus the borders, so the area left
                // for the image equals its size and the scale below is 1. Example: 30 x 22.5
                // points and 10 mm borders give 86.7 x 79.2 points.
                double pageWidth = imageWidth + borderLeft + borderRight;
                double pageHeight = imageHeight + borderTop + borderBottom;

                if (image.paperSize != PaperSize.Original)
                {
                    // The table holds portrait sizes, so landscape takes element 1, the paper
                    // height, as the page width. Example: A4 landscape is 297 x 210 mm, 841.9 x
                    // 595.3 points.
                    int side = (image.paperOrientation == PaperOrientation.Landscape) ? 1 : 0;

                    pageWidth = MillimetresToPoints(paperSizes[image.paperSize][side]);
                    pageHeight = MillimetresToPoints(paperSizes[image.paperSize][1 - side]);
                }

                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(pageWidth);
                page.Height = XUnit.FromPoint(pageHeight);

                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    // Filled first and over the whole page, borders included, so everything drawn
                    // after lies on top of it.
                    graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(image.backgroundColor.ToArgb())), 0, 0, pageWidth, pageHeight);

                    double areaWidth = pageWidth - borderLeft - borderRight;
                    double areaHeight = pageHeight - borderTop - borderBottom;
                    // The smaller ratio fits the image without distortion, and it may enlarge as
                    // well as shrink. Example on A6 portrait with 10 mm borders: the area is 240.9
                    // x 362.8 points and the image 30 x 22.5, so scale = min(8.03, 16.13) = 8.03
                    // and the image is drawn 240.9 x 180.7.
                    double scale = Math.Min(areaWidth / imageWidth, areaHeight / imageHeight);
                    double x = borderLeft + (areaWidth - imageWidth * scale) / 2;
                    // Centres the image in the area left inside the borders: in the example, y =
                    // 28.35 + (362.8 - 180.7) / 2 = 119.4.
                    double y = borderTop + (areaHeight - imageHeight * scale) / 2;

                    graphics.DrawImage(XImage.FromStream(jpeg), x, y, imageWidth * scale, imageHeight * scale);

                    // Drawn after the image and from its placed rectangle, so the lines lie on top
                    // of it and follow the image's edges, not the borders.
                    DrawCutLines(graphics, image.cutLines, x, y, imageWidth * scale, imageHeight * scale, pageWidth, pageHeight);
                }
            }
        }

        /// <summary>
        /// The frame as JPEG at jpegQualityFactor: scaled to reduceImageSizePercentage, rotated
        /// clockwise, transparent parts in the background colour.
        /// </summary>
        private static MemoryStream Recompress(System.Drawing.Image source, Image image, PDFSettings pdfSettings)
        {
            int width = source.Width;
            int height = source.Height;

            if (pdfSettings.reduceImageSize)
            {
                // Integer arithmetic truncates: 40 pixels at 50 % give 20, and 3 pixels at 10 %
                // give 0, raised to 1 so the Bitmap can be created.
                width = Math.Max(1, width * pdfSettings.reduceImageSizePercentage / 100);
                height = Math.Max(1, height * pdfSettings.reduceImageSizePercentage / 100);
            }

            bool turned = (image.rotation == 90 || image.rotation == 270);

            // Width and height are swapped for quarter turns, so a 40 x 30 frame at 90 degrees
            // yields a 30 x 40 bitmap. The 24-bit format has no alpha channel.
            using (Bitmap bitmap = new Bitmap(turned ? height : width, turned ? width : height, PixelFormat.Format24bppRgb))
            {
                // Turned about the centre by a transform: libgdiplus' RotateFlip can crash on
                // 24-bit bitmaps.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Cleared before drawing so that transparent parts of the source end up in
                    // this colour.
                    graphics.Clear(image.backgroundColor);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // The origin moves to the bitmap's centre, the rotation follows, and the image
                    // is drawn centred on that origin at its unturned size, so the turned picture
                    // exactly covers the swapped bitmap.
                    graphics.TranslateTransform(bitmap.Width / 2f, bitmap.Height / 2f);
                    graphics.RotateTransform(image.rotation);
                    graphics.DrawImage(source, -width / 2f, -height / 2f, width, height);
                }

                // The installed JPEG encoder, matched by its format GUID.
                ImageCodecInfo jpegCodec = Array.Find(ImageCodecInfo.GetImageEncoders(), codec => codec.FormatID == ImageFormat.Jpeg.Guid);

                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pdfSettings.jpegQualityFactor);

                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, jpegCodec, parameters);
                // Rewound so the reader in AddPage starts at the first byte; the caller owns the
                // returned stream.
                stream.Position = 0;

                return stream;
            }
        }

        /// <summary>
        /// Long: lines along the image's edges across the whole page. Short: only their parts
        /// out in the border, marks at the image's corners.
        /// </summary>
        private static void DrawCutLines(XGraphics graphics, CutLines cutLines, double x, double y, double width, double height, double pageWidth, double pageHeight)
        {
            if (cutLines == CutLines.No) return;

            // Half a point wide, in page coordinates measured from the top-left corner.
            XPen pen = new XPen(XColors.Black, 0.5);

            // Vertical lines at the image's left and right edges.
            foreach (double lineX in new double[] { x, x + width })
            {
                if (cutLines == CutLines.Long)
                {
                    graphics.DrawLine(pen, lineX, 0, lineX, pageHeight);
                }
                else
                {
                    // Two segments per edge, from the page top to the image top and from the image
                    // bottom to the page bottom, so the image itself stays unmarked; Short gives 8
                    // segments where Long gives 4 lines.
                    graphics.DrawLine(pen, lineX, 0, lineX, y);
                    graphics.DrawLine(pen, lineX, y + height, lineX, pageHeight);
                }
            }

            // Horizontal lines at the image's top and bottom edges, split the same way around the
            // image.
            foreach (double lineY in new double[] { y, y + height })
            {
                if (cutLines == CutLines.Long)
                {
                    graphics.DrawLine(pen, 0, lineY, pageWidth, lineY);
                }
                else
                {
                    graphics.DrawLine(pen, 0, lineY, x, lineY);
                    graphics.DrawLine(pen, x + width, lineY, pageWidth, lineY);
                }
            }
        }

        private static double MillimetresToPoints(double millimetres)
        {
            // 72 points per inch over 25.4 mm per inch: 10 mm is 28.3465 points.
            return millimetres * 72.0 / 25.4;
        }

        private void OnConvertEvent(int currentStep, int maxSteps, string description)
        {
            // Raised synchronously on the converting thread, so a handler sees the steps in order;
            // with no subscriber nothing happens.
            if (convertEventHandler != null) convertEventHandler(this, new ProgressEventArgs(currentStep, maxSteps, description));
        }
    }
}
