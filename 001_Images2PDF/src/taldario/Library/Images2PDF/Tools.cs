using System;
using System.Drawing.Imaging;
using System.IO;

namespace taldario.Images2PDF
{
    /// <summary>
    /// File and image helpers of the Images2PDF programs.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// True when the file can't be opened for writing, as while another program holds it.
        /// </summary>
        public static bool FileIsLocked(FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Size and number of frames of an image file; all 0 when it can't be read.
        /// </summary>
        public static void GetImageProperties(string fileName, out int width, out int height, out int framesCount)
        {
            width = height = framesCount = 0;

            try
            {
                using (System.Drawing.Image image = LoadImage(fileName))
                {
                    width = image.Width;
                    height = image.Height;
                    framesCount = image.GetFrameCount(FrameDimension(image));
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool IsValidImage(string fileName)
        {
            int width, height, framesCount;

            GetImageProperties(fileName, out width, out height, out framesCount);

            return framesCount > 0;
        }

        /// <summary>
        /// Reads an image file into memory, so the file isn't held open. PCX files are read by
        /// PcxReader, all others by System.Drawing.
        /// </summary>
        internal static System.Drawing.Image LoadImage(string fileName)
        {
            if (Path.GetExtension(fileName).ToUpperInvariant() == ".PCX") return PcxReader.Read(fileName);

            return System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        /// <summary>
        /// The dimension the frames of a multipage TIF (pages) or GIF (time) are counted in.
        /// </summary>
        internal static FrameDimension FrameDimension(System.Drawing.Image image)
        {
            return new FrameDimension(image.FrameDimensionsList[0]);
        }
    }
}
