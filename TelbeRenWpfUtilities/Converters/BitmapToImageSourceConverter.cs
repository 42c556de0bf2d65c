using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;

namespace TelbeRen.WpfUtilities.Converters
{
	/// <summary>
	/// This converter will take a default window bitmap and and render a bitmap source to put on
	/// an image
	/// </summary>
	public class BitmapToImageSourceConverter : IValueConverter
	{
        /// <summary>
        /// This function will convert from a bitmap to an image source
        /// </summary>
        /// <param name="value">default system drwaing bitmap</param>
        /// <param name="targetType">always target type image source</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">culture for the convert</param>
        /// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var bitmap = value as Bitmap;

			// Null or a non-Bitmap value throws instead of returning an empty image, so the
			// binding source must always supply a Bitmap.
			if (bitmap == null) throw new ArgumentNullException("bitmap");

			var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

			// Locking as 32bpp ARGB yields four bytes per pixel in B, G, R, A memory order, which
			// is what Bgra32 below expects.
			var bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			try
			{
				// Assumes stride equals width times 4; for example a 100 x 50 bitmap gives 100 *
				// 50 * 4 = 20000 bytes.
				var size = (rect.Width * rect.Height) * 4;

				// BitmapSource.Create copies the pixels, so the returned image stays valid after
				// UnlockBits in the finally block.
				return BitmapSource.Create(
					bitmap.Width, bitmap.Height,
					bitmap.HorizontalResolution, bitmap.VerticalResolution,
					System.Windows.Media.PixelFormats.Bgra32, null,
					bitmapData.Scan0, size, bitmapData.Stride);
			}
			finally
			{
				// Runs even if Create throws, so the bitmap is never left locked.
				bitmap.UnlockBits(bitmapData);
			}
		}

        /// <summary>
        /// Converting an image source back to a bitmap is not supported
        /// </summary>
        /// <param name="value">image source</param>
        /// <param name="targetType">bitmap</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>Not supported</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
