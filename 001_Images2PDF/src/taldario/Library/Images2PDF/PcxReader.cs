/*
 * Decodes a PCX file into a 24-bit System.Drawing bitmap in one pass over its bytes. It checks the
 * 128-byte header, expands the run-length data into a buffer of scan lines, and then builds BGR
 * pixels, either through the 256-colour palette at the end of the file or from three colour
 * planes. Last, it copies the header resolution. Other depths and plane counts throw
 * NotSupportedException, while truncated or malformed data throws InvalidDataException; the caller
 * owns the returned bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace taldario.Images2PDF
{
    /// <summary>
    /// Reads run-length encoded PCX files with 8-bit palette (one plane) or 24-bit colour (three
    /// planes), which System.Drawing can't read on every platform.
    /// </summary>
    internal static class PcxReader
    {
        private const string notSupportedMessage = "Only 8-bit paletted and 24-bit PCX files are supported.";

        public static Bitmap Read(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);

            // Byte 0 marks a PCX file and byte 2 = 1 marks run-length encoding; the image data
            // starts right after the 128 header bytes.
            if (data.Length < 128 || data[0] != 0x0A || data[2] != 1) throw new InvalidDataException("Not a PCX file.");

            int bitsPerPixel = data[3];
            // The header stores inclusive bounds, hence the +1: Xmin 0 and Xmax 69 give 70 pixels.
            // An Xmax below Xmin gives 0 or less, which is refused below.
            int width = BitConverter.ToUInt16(data, 8) - BitConverter.ToUInt16(data, 4) + 1;
            int height = BitConverter.ToUInt16(data, 10) - BitConverter.ToUInt16(data, 6) + 1;
            int planes = data[65];
            int bytesPerLine = BitConverter.ToUInt16(data, 66);

            // Each plane line must hold at least width bytes; any extra bytes per line are padding
            // and are skipped when the pixels are built.
            if (bitsPerPixel != 8 || (planes != 1 && planes != 3) || width <= 0 || height <= 0 || bytesPerLine < width)
                throw new NotSupportedException(notSupportedMessage);

            // The scan lines of all planes, one after another; a run may go on into the next line.
            byte[] lines = new byte[height * planes * bytesPerLine];
            int position = 128;

            // i advances only inside the run loop, and the loop ends as soon as the buffer is
            // full, however much data is left.
            for (int i = 0; i < lines.Length; )
            {
                if (position >= data.Length) throw new InvalidDataException("The PCX data ends too early.");

                byte value = data[position++];
                int count = 1;

                // A byte with its top two bits set marks a run: the low six bits give the count (0
                // to 63), and the next byte is repeated. A count of 0 writes nothing but still
                // consumes the value byte. Example: C3 7F writes 7F three times.
                if (value >= 0xC0)
                {
                    count = value & 0x3F;
                    if (position >= data.Length) throw new InvalidDataException("The PCX data ends too early.");
                    value = data[position++];
                }

                // A run longer than the space left is cut off at the end of the buffer.
                for (; count > 0 && i < lines.Length; count--) lines[i++] = value;
            }

            // An 8-bit file ends with 0x0C and a palette of 256 RGB entries.
            int paletteOffset = data.Length - 769;

            // The palette must start after the decoded data, so a marker byte that belongs to the
            // image data is never taken for a palette.
            if (planes == 1 && (paletteOffset < position || data[paletteOffset] != 0x0C))
                throw new InvalidDataException("The PCX file has no 256-colour palette.");

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // Rows are padded to Stride bytes, and the padding stays zero.
            byte[] pixels = new byte[bitmapData.Stride * height];

            for (int y = 0; y < height; y++)
            {
                // Start of row y in the buffer; planes 1 and 2 follow plane 0 at steps of
                // bytesPerLine.
                int line = y * planes * bytesPerLine;

                for (int x = 0; x < width; x++)
                {
                    int target = y * bitmapData.Stride + x * 3;

                    // System.Drawing keeps 24-bit pixels as blue, green, red.
                    for (int colour = 0; colour < 3; colour++)
                    {
                        // Colours 0, 1 and 2 are red, green and blue in the source and go to
                        // offsets 2, 1 and 0. For a paletted file, index k reads the three bytes
                        // at paletteOffset + 1 + 3k.
                        pixels[target + 2 - colour] = (planes == 1)
                            ? data[paletteOffset + 1 + lines[line + x] * 3 + colour]
                            : lines[line + colour * bytesPerLine + x];
                    }
                }
            }

            // The pixels are copied into the locked bits before UnlockBits, which commits them to
            // the bitmap.
            Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            bitmap.UnlockBits(bitmapData);

            int horizontalDpi = BitConverter.ToUInt16(data, 12);
            int verticalDpi = BitConverter.ToUInt16(data, 14);

            // Set only when both values are positive; otherwise the bitmap keeps the resolution it
            // was created with.
            if (horizontalDpi > 0 && verticalDpi > 0) bitmap.SetResolution(horizontalDpi, verticalDpi);

            return bitmap;
        }
    }
}
