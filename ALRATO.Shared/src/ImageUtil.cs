using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ALRATO.Shared
{
    public static class ImageUtil
    {
        /// <summary>
        /// Process-wide switch: once one PNG-based icon fails to load, every later call skips
        /// building ICO data and uses GetHicon directly.
        /// </summary>
        private static bool BitmapToIconCompatibility;

        /// <summary>
        /// Creates a <see cref="Icon"/> from a <see cref="Image"/>.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Icon ImageToIcon(Image image)
        {
            if (null == image)
            {
                return null;
            }
            // A Bitmap argument is passed on as is, so BitmapToIcon disposes the caller's image.
            // Any other Image is copied first, and only the copy is disposed.
            if (image is Bitmap bitmap)
            {
                return BitmapToIcon(bitmap);
            }
            return BitmapToIcon(new Bitmap(image));
        }

        /// <summary>
        /// Creates an <see cref="Icon"/> from an <see cref="Bitmap"/>.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static Icon BitmapToIcon(Bitmap bitmap)
        {
            // The bitmap is disposed on every path, including the GetHicon fallback, so callers
            // must not use it afterwards.
            using (bitmap)
            {
                if (BitmapToIconCompatibility)
                {
                    return Icon.FromHandle(bitmap.GetHicon());
                }

                byte[] imagedata_pngformat;

                using (MemoryStream pngStream = new MemoryStream())
                {

                    // The image is embedded as PNG. ICO files may hold PNG data in place of a DIB,
                    // which keeps 32-bit alpha.
                    bitmap.Save(pngStream, ImageFormat.Png);

                    imagedata_pngformat = pngStream.ToArray();
                }

                byte[] iconfiledata;

                using (MemoryStream iconStream = new MemoryStream())
                {
                    // ICONDIR has 6 bytes: reserved 0, type 1 for icon, and image count 1. One
                    // 16-byte ICONDIRENTRY follows, so the PNG data starts at offset 6 + 16 = 22.
                    var writer = new BinaryWriter(iconStream);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)1);
                    writer.Write((short)1);
                    // Width and height take one byte each, so only the low 8 bits are kept. 256
                    // becomes 0, which ICO readers take as 256.
                    writer.Write((byte)bitmap.Width);
                    writer.Write((byte)bitmap.Height);
                    // Palette colour count 0 and a reserved 0 byte come first, then 0 planes and
                    // 32 bits per pixel.
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)0);
                    writer.Write((short)32);
                    // Size of the PNG payload as a 4-byte int.
                    writer.Write(imagedata_pngformat.Length);
                    writer.Write(22); //sizeof ico header

                    writer.Write(imagedata_pngformat);

                    writer.Flush();
                    // Disposing the writer also closes iconStream. ToArray still works on a closed
                    // MemoryStream.
                    writer.Dispose();

                    iconfiledata = iconStream.ToArray();
                }

                try
                {
                    using (MemoryStream iconStream = new MemoryStream(iconfiledata))
                    {
                        return new Icon(iconStream);
                    }
                }
                catch
                {
                    // If the PNG-based icon cannot be read, fall back to a GDI icon handle and
                    // remember that for all later calls.
                    BitmapToIconCompatibility = true;
                    return Icon.FromHandle(bitmap.GetHicon());
                }
            }
        }

        /// <summary>
        /// Gets the File extension (without leading dot) of a <see cref="ImageFormat"/>.
        /// </summary>
        /// <param name="format"></param>
        public static string GetFileType(ImageFormat format)
        {
            // Known formats map to an extension without a dot. MemoryBmp maps to bmp and Exif to
            // exf, and any other format falls back to jpg.
            if (format == ImageFormat.Bmp)
            {
                return @"bmp";
            }
            if (format == ImageFormat.Emf)
            {
                return @"emf";
            }
            if (format == ImageFormat.Exif)
            {
                return @"exf";
            }
            if (format == ImageFormat.Gif)
            {
                return @"gif";
            }
            if (format == ImageFormat.Icon)
            {
                return @"ico";
            }
            if (format == ImageFormat.Jpeg)
            {
                return @"jpg";
            }
            if (format == ImageFormat.MemoryBmp)
            {
                return @"bmp";
            }
            if (format == ImageFormat.Png)
            {
                return @"png";
            }
            if (format == ImageFormat.Tiff)
            {
                return @"tif";
            }
            if (format == ImageFormat.Wmf)
            {
                return @"wmf";
            }
            return "jpg";
        }

        /// <summary>
        /// Makes an <see cref="Image"/> disabled in form of converting to grayscale.<br/>
        /// When trying to convert <see cref="Image"/>, and the type of image is not supported, a new <see cref="Image"/> is created.
        /// </summary>
        /// <param name="img"></param>
        public static void DisableImage(ref Image img)
        {
            Image @new;
            // 24 and 32 bpp images are greyed in place through LockBits. Indexed formats are
            // copied first, because SetPixel does not work on indexed pixel formats. All other
            // formats use the slower GetPixel/SetPixel path.
            switch (img.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppArgb:
                    @new = DisableImageLockBits(img);
                    break;
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    {
                        Bitmap bitmap = new Bitmap(img); 
                        bitmap.MakeTransparent();
                        @new = DisableImagePixel(bitmap);
                        break;
                    }
                default:
                    @new = DisableImagePixel(img);
                    break;
            }

            // The helpers return img itself when it already was a Bitmap. Only a replaced image is
            // disposed, and the caller's variable is updated through ref.
            if (@new != img)
            {
                img.Dispose();
            }

            img = @new;
        }

        private static Image DisableImageLockBits(Image img)
        {
            // A non-Bitmap Image is copied, and the copy is what gets modified and returned.
            Bitmap bitmap = img as Bitmap ?? new Bitmap(img); 
            System.Drawing.Rectangle bitmapRectangle = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(bitmapRectangle, ImageLockMode.ReadWrite, bitmap.PixelFormat);
            IntPtr Iptr = data.Scan0;
            // Stride is the padded row length in bytes. Abs also covers bottom-up bitmaps, which
            // have a negative stride.
            int bytes = Math.Abs(data.Stride) * bitmap.Height;
            byte[] arr = new byte[bytes];
            Marshal.Copy(Iptr, arr, 0, bytes);
            switch (bitmap.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                    // 24 bpp rows are padded to a multiple of 4 bytes, so each row is walked
                    // separately and only Width*3 bytes are touched. Example: width 5 gives 15
                    // data bytes in a 16-byte stride.
                    for (int row = 0; row < bitmap.Height; row++)
                    {
                        int rowStart = row * Math.Abs(data.Stride);
                        for (int i = rowStart; i < rowStart + bitmap.Width * 3; i += 3)
                        {
                            arr[i] = arr[i + 1] = arr[i + 2] = DisablePixel(arr[i], arr[i + 1], arr[i + 2]);
                        }
                    }
                    break;
                case PixelFormat.Format32bppArgb:
                    // 32 bpp rows have no padding (stride = Width*4), so the buffer is walked
                    // flat. The fourth byte of each pixel (alpha) is left unchanged.
                    for (int i = 0; i < arr.Length; i += 4)
                    {
                        arr[i] = arr[i + 1] = arr[i + 2] = DisablePixel(arr[i], arr[i + 1], arr[i + 2]);
                    }
                    break;
            }
            // Changes in arr reach the bitmap only through this copy, which must happen before
            // UnlockBits.
            Marshal.Copy(arr, 0, Iptr, bytes);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private static Image DisableImagePixel(Image img)
        {
            Bitmap bitmap = img as Bitmap ?? new Bitmap(img); 
            for (int w = 0; w < bitmap.Width; w++)
            {
                for (int h = 0; h < bitmap.Height; h++)
                {
                    Color pixel = bitmap.GetPixel(w, h);
                    byte newValue = DisablePixel(pixel.R, pixel.G, pixel.B);
                    bitmap.SetPixel(w, h, Color.FromArgb(newValue, newValue, newValue));
                }
            }
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte DisablePixel(byte r, byte g, byte b)
        {
            // The weights sum to 0.5, and 127 - 7 = 120 is added. Results range from 120 for black
            // to 247 for white (127.5 + 120, truncated), giving a light, low-contrast grey that
            // never overflows a byte.
            return unchecked((byte)(r * 0.1495 + g * 0.2935 + b * 0.057 + Byte.MaxValue / 2 - 7));
        }
    }
}
