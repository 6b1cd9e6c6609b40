/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource by cloning it to 32-bit ARGB, locking the clone's
 * pixels and passing them to BitmapSource.Create, unlocking even if that call throws.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace Evvovik.Video.DirectShow.Extensions
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Copies a captured frame into a WPF BitmapSource (32 bits a pixel).
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // The clone gives a known pixel layout whatever the source format; GDI+
            // Format32bppArgb stores bytes in the same order as WPF Bgra32.
            using (var copy = bitmap.Clone(rect, PixelFormat.Format32bppArgb))
            {
                var data = copy.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // BitmapSource.Create copies the buffer, so the clone can be unlocked and
                    // disposed afterwards; at 640 pixels wide the stride is 2560 bytes.
                    return BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96,
                        System.Windows.Media.PixelFormats.Bgra32, null, data.Scan0, data.Stride * bitmap.Height, data.Stride);
                }
                finally
                {
                    copy.UnlockBits(data);
                }
            }
        }
    }
}
