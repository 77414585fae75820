using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorlaRio.FrameworkExceptions.Util
{
    /// <summary>
    /// Gives some DPI utilities.
    /// </summary>
    public static class DpiUtils
    {
        private static readonly float dpiFactorX;
        private static readonly float dpiFactorY;

        /// <summary>
        /// The factors are read once from the screen device context at 96 DPI as 1.0; at 144 DPI
        /// both become 1.5.
        /// </summary>
        static DpiUtils()
        {
            // Ohne Angabe ist der Faktor 1x1
            dpiFactorX = 1F;
            dpiFactorY = 1F;

            // DpiX sollte im laufenden Betrieb konstant sein
            using(Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiFactorX = graphics.DpiX / 96f;
                dpiFactorY = graphics.DpiY / 96f;
            }
        }

        /// <summary>
        /// Scales the image scaling size of the given strip.
        /// </summary>
        /// <param name="strip">The strip to scale.</param>
        public static void Scale(ToolStrip strip)
        {
            // Only the X factor is tested; a screen with a different Y factor alone is left
            // unscaled.
            if (dpiFactorX != 1F)
            {
                strip.ImageScalingSize = Scale(strip.ImageScalingSize);
            }
        }

        /// <summary>
        /// Scales the given point.
        /// </summary>
        /// <param name="p">The point to scale.</param>
        /// <returns>The scaled point.</returns>
        public static Point Scale(Point p)
        {
            // Math.Round rounds to even by default: at factor 1.5, 3 gives 4.5, which becomes 4,
            // and 5 gives 7.5, which becomes 8.
            return new Point((int)Math.Round(p.X * dpiFactorX), (int)Math.Round(p.Y * dpiFactorY));
        }

        /// <summary>
        /// Scales the given size.
        /// </summary>
        /// <param name="p">The size to scale.</param>
        /// <returns>The scaled size.</returns>
        public static Size Scale(Size p)
        {
            return new Size((int)Math.Round(p.Width * dpiFactorX), (int)Math.Round(p.Height * dpiFactorY));
        }

        /// <summary>
        /// Scales the given size.
        /// </summary>
        /// <param name="p">The size to scale.</param>
        /// <returns>The scaled size.</returns>
        public static SizeF Scale(SizeF p)
        {
            return new SizeF(p.Width * dpiFactorX, p.Height * dpiFactorY);
        }

        /// <summary>
        /// Scales the given x value.
        /// </summary>
        /// <param name="x">The x value to scale.</param>
        /// <returns>The scaled x value.</returns>
        public static int ScaleX(int x)
        {
            return (int)Math.Round(x * dpiFactorX);
        }

        /// <summary>
        /// Scales the given y value.
        /// </summary>
        /// <param name="y">The y value to scale.</param>
        /// <returns>The scaled y value.</returns>
        public static int ScaleY(int y)
        {
            return (int)Math.Round(y * dpiFactorY);
        }

        /// <summary>
        /// Unscales the given point.
        /// </summary>
        /// <param name="p">The point to scale.</param>
        /// <returns>The scaled point.</returns>
        public static Point Unscale(Point p)
        {
            // Scaling and then unscaling may not give back the starting value after rounding: at
            // 1.25, 1 scales to 1 and unscales to 1, but 3 scales to 4 and unscales to 3.
            return new Point((int)Math.Round(p.X / dpiFactorX), (int)Math.Round(p.Y / dpiFactorY));
        }

        /// <summary>
        /// Unscales the given point.
        /// </summary>
        /// <param name="p">The point to unscale.</param>
        /// <returns>The scaled point.</returns>
        public static PointF Unscale(PointF p)
        {
            return new PointF(p.X / dpiFactorX, p.Y / dpiFactorY);
        }

        /// <summary>
        /// Unscales the given size.
        /// </summary>
        /// <param name="p">The size to scale.</param>
        /// <returns>The scaled size.</returns>
        public static Size Unscale(Size p)
        {
            return new Size((int)Math.Round(p.Width / dpiFactorX), (int)Math.Round(p.Height / dpiFactorY));
        }

        /// <summary>
        /// Unscales the given size.
        /// </summary>
        /// <param name="p">The size to scale.</param>
        /// <returns>The scaled size.</returns>
        public static SizeF Unscale(SizeF p)
        {
            return new SizeF(p.Width / dpiFactorX, p.Height / dpiFactorY);
        }

        /// <summary>
        /// Unscales the given x value.
        /// </summary>
        /// <param name="x">The x value to scale.</param>
        /// <returns>The scaled x value.</returns>
        public static int UnscaleX(int x)
        {
            return (int)Math.Round(x / dpiFactorX);
        }

        /// <summary>
        /// Unscales the given y value.
        /// </summary>
        /// <param name="y">The y value to scale.</param>
        /// <returns>The scaled y value.</returns>
        public static int UnscaleY(int y)
        {
            return (int)Math.Round(y / dpiFactorY);
        }

        /// <summary>
        /// The x- and y-factor.
        /// </summary>
        public static double PixelsPerDip
        {
            // Only the X factor is returned, although the Y factor may differ.
            get { return dpiFactorX; }
        }
    }
}
