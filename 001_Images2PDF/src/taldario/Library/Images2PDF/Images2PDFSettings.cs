using System.Drawing;
using System.Xml.Serialization;

namespace taldario.Images2PDF
{
    /// <summary>
    /// An Images2PDF settings file, read by Import.LoadImages2PDFSettingsFromFile.
    /// </summary>
    public class Images2PDFSettings
    {
        public Images2PDFSettingsData Images2PDFSettingsData = new Images2PDFSettingsData();
    }

    public class Images2PDFSettingsData
    {
        public ImportSettings ImportSettings = new ImportSettings();
        public ExportSettings ExportSettings = new ExportSettings();
        public Miscellaneous Miscellaneous = new Miscellaneous();
    }

    public class ImportSettings
    {
        public ImageSettings ImageSettings = new ImageSettings();
        public ImportCommon ImportCommon = new ImportCommon();
    }

    public class ImageSettings
    {
        public PaperSize paperSize = PaperSize.Original;
        public PaperOrientation paperOrientation = PaperOrientation.Portrait;
        public bool useBorders;
        public Borders Borders = new Borders();
        public CutLines cutLines = CutLines.No;
        public int rotation;

        [XmlIgnore]
        public Color backgroundColor = Color.White;

        /// <summary>
        /// backgroundColor in the settings file, as an HTML colour such as #ffffff.
        /// </summary>
        [XmlElement("backgroundColor")]
        public string BackgroundColorHtml
        {
            get { return ColorTranslator.ToHtml(backgroundColor); }
            set { backgroundColor = ColorTranslator.FromHtml(value); }
        }
    }

    public class ImportCommon
    {
        public bool importImagesOnlyOnce;
    }

    public class ExportSettings
    {
        public PDFSettings PDFSettings = new PDFSettings();
    }

    public class PDFSettings
    {
        public string title = "";
        public string author = "";
        public string subject = "";
        public string keywords = "";

        /// <summary>
        /// Quality (1 to 100) of every image that is recompressed as JPEG.
        /// </summary>
        public int jpegQualityFactor = 75;

        /// <summary>
        /// JPEG files are embedded as they are, unless rotation or reduceImageSize changes them.
        /// </summary>
        public bool jpegLeaveAsOriginal = true;

        public bool reduceImageSize;
        public int reduceImageSizePercentage = 100;
        public PageLayout pageLayout = PageLayout.SinglePage;
        public PageMode pageMode = PageMode.UseNone;
    }

    public class Miscellaneous
    {
        public bool startPDFReaderAfterExport;
    }
}
