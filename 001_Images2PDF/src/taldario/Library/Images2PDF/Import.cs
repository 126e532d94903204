using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using taldario.Tools;

namespace taldario.Images2PDF
{
    /// <summary>
    /// Reads Images2PDF settings files and image lists (.images2pdf), both XML.
    /// </summary>
    public class Import
    {
        private const string fileNotReadMessage = "The file \"{0}\" could not be read: {1}";
        private const string listVersionMessage = "The Images2PDF list \"{0}\" has the version {1}; only lists up to version {2} can be read.";

        /// <summary>
        /// Reports why a file could not be read, as a message (step -2).
        /// </summary>
        public event EventHandler<ProgressEventArgs> importEventHandler;

        public bool LoadImages2PDFSettingsFromFile(string fileName, out Images2PDFSettings images2PDFSettings)
        {
            images2PDFSettings = Deserialize<Images2PDFSettings>(fileName);

            return images2PDFSettings != null;
        }

        /// <summary>
        /// Returns the images of the list, or null when it can't be read or its version is newer
        /// than the given one.
        /// </summary>
        public List<Image> LoadImagesList(string fileName, Version version)
        {
            ImagesList imagesList = Deserialize<ImagesList>(fileName);

            if (imagesList == null) return null;

            Version listVersion;

            if (!Version.TryParse(imagesList.version, out listVersion) || listVersion > version)
            {
                OnImportEvent(String.Format(listVersionMessage, fileName, imagesList.version, version));

                return null;
            }

            return imagesList.images;
        }

        private T Deserialize<T>(string fileName) where T : class
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                // XmlSerializer puts the reason into the inner exception.
                OnImportEvent(String.Format(fileNotReadMessage, fileName, (ex.InnerException ?? ex).Message));

                return null;
            }
        }

        private void OnImportEvent(string message)
        {
            if (importEventHandler != null) importEventHandler(this, new ProgressEventArgs(-2, 0, message));
        }
    }

    /// <summary>
    /// The content of an .images2pdf file.
    /// </summary>
    [XmlRoot("Images2PDF")]
    public class ImagesList
    {
        [XmlAttribute]
        public string version;

        [XmlElement("Image")]
        public List<Image> images = new List<Image>();
    }
}
