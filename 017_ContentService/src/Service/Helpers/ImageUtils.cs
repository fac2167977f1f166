/*
 * Shrinks an image file to fit a height or width limit and saves the smaller copy as JPEG,
 * returning whether anything was written.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ContentService.Service.Helpers
{
	internal static class ImageUtils
	{
		public static bool ResizeImage(string sourceImageFilePath, string outputImageFileName, int maxImageHeight, int maxImageWidth)
		{
			var realyCompressed = false;
			using (var img = Image.FromFile(sourceImageFilePath))
			{
				var newWidth = img.Width;
				var newHeight = img.Height;

				// Portrait or square images are limited by height and landscape ones by width;
				// only the governing side is checked. For example, 3000x2000 with a width limit of
				// 1000 becomes 1000x666 after truncation.
				if(newWidth <= newHeight)
				{
					if(maxImageHeight < newHeight)
					{
						newHeight = maxImageHeight;
						newWidth = (int) ((float)img.Width/(float)img.Height*newHeight);
					}
				}
				else
				{
					if(maxImageWidth < newWidth)
					{
						newWidth = maxImageWidth;
						newHeight = (int) ((float)img.Height/(float)img.Width*newWidth);
					}
				}

				// If no scaling was needed, no file is written and false is returned.
				if (newWidth != img.Width || newHeight != img.Height) {
					using (var bmp = new Bitmap (newWidth, newHeight)) {
						using (var graphics = Graphics.FromImage (bmp)) {
							graphics.DrawImage (img, 0, 0, newWidth, newHeight); 
						}
						bmp.Save (outputImageFileName, ImageFormat.Jpeg);
						realyCompressed = true;
					}
				}
			}
			return realyCompressed;
		}
	}
}
