using System;
using System.Drawing;

namespace taldario.Controls.TabControl
{
    /// <summary>
    /// Scales pixel sizes made for 96 dpi to the screen's DPI.
    /// </summary>
    internal static class DpiHelper
    {
        /// <summary>
        /// The screen's horizontal DPI over 96, read once.
        /// </summary>
        public static readonly float ScaleFactorX = ReadScaleFactorX();

        private static float ReadScaleFactorX()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX / 96f;
            }
        }

        /// <summary>
        /// The size scaled by ScaleFactorX in both directions.
        /// </summary>
        public static Size Scale(Size size)
        {
            return new Size((int)Math.Round(size.Width * ScaleFactorX), (int)Math.Round(size.Height * ScaleFactorX));
        }
    }
}
