// Stand-in for WPF's PresentationCore (Mono has no WPF): a bitmap in memory (BitmapSource) and the
// pixel formats the modules name, so that captured images can be handed to the host stand-in.
using System;
using System.Runtime.InteropServices;

namespace System.Windows.Media
{
    public struct PixelFormat
    {
        internal PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; private set; }
    }

    public static class PixelFormats
    {
        /// <summary>
        /// 32 bits a pixel: blue, green, red, alpha.
        /// </summary>
        public static PixelFormat Bgra32
        {
            get { return new PixelFormat(32); }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapPalette
    {
    }

    /// <summary>
    /// A bitmap held in memory: rows of PixelWidth pixels, each Format.BitsPerPixel bits wide.
    /// </summary>
    public class BitmapSource
    {
        private readonly byte[] _pixels;
        private readonly int _stride;

        private BitmapSource(int pixelWidth, int pixelHeight, PixelFormat format, byte[] pixels, int stride)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Format = format;
            _pixels = pixels;
            _stride = stride;
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public PixelFormat Format { get; private set; }

        /// <summary>
        /// Copies the pixels out of the buffer (pixelHeight rows of stride bytes).
        /// </summary>
        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat,
                                          BitmapPalette palette, IntPtr buffer, int bufferSize, int stride)
        {
            if (bufferSize < stride * pixelHeight)
            {
                throw new ArgumentException("Buffer too small for the image.", "bufferSize");
            }
            var pixels = new byte[stride * pixelHeight];
            Marshal.Copy(buffer, pixels, 0, pixels.Length);
            return new BitmapSource(pixelWidth, pixelHeight, pixelFormat, pixels, stride);
        }

        /// <summary>
        /// Copies all rows into the array, stride bytes a row, starting at offset.
        /// </summary>
        public void CopyPixels(Array pixels, int stride, int offset)
        {
            int rowBytes = PixelWidth * Format.BitsPerPixel / 8;
            for (int y = 0; y < PixelHeight; y++)
            {
                Buffer.BlockCopy(_pixels, y * _stride, pixels, offset + y * stride, rowBytes);
            }
        }
    }
}
