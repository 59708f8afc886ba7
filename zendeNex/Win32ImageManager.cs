using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace zendeNex
{
	/// <summary>
	/// Reads a photo's size and writes its thumbnail bitmap.
	/// </summary>
	public class Win32ImageManager
	{
		private const int ThumbWidth = 150;
		private const int ThumbHeight = 120;

		private Win32ImageManager()
		{
		}

		/// <summary>
		/// Returns null on success, or the error text.
		/// </summary>
		public static string MakeThumbnail(string theImagePath, string theThumbPath, out int theWidth, out int theHeight)
		{
			theWidth = 0;
			theHeight = 0;
			try
			{
				using (Image image = Image.FromFile(theImagePath))
				{
					theWidth = image.Width;
					theHeight = image.Height;
					// Keeps the aspect ratio inside the thumbnail frame.
					float scale = Math.Min(ThumbWidth / (float)theWidth, ThumbHeight / (float)theHeight);
					int w = Math.Max(1, (int)(theWidth * scale));
					int h = Math.Max(1, (int)(theHeight * scale));
					using (Bitmap thumb = new Bitmap(w, h))
					{
						using (Graphics g = Graphics.FromImage(thumb))
							g.DrawImage(image, 0, 0, w, h);
						thumb.Save(theThumbPath, ImageFormat.Bmp);
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}
	}
}
