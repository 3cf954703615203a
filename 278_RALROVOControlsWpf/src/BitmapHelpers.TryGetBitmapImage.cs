using System;
using System.Windows.Media.Imaging;

namespace RALROVO.Controls.Wpf
{
	public partial class BitmapHelpers
	{
		/// <summary>
		/// The image at the (pack) URI, or null when there is none or it cannot be loaded (
		/// written from its callers, which pass icon URIs read from metadata that may be absent).
		/// </summary>
		public static BitmapImage TryGetBitmapImage(string uriString)
		{
			if (string.IsNullOrEmpty(uriString))
				return null;
			try
			{
				var image = new BitmapImage();
				image.BeginInit();
				image.UriSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
				image.EndInit();
				return image;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
