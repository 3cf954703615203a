/*
 * Holds the size, resize and placement settings for a dialog window.
 */
using System;
using System.Windows;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public class WindowParameters
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public double MinWidth { get; set; }
		public double MinHeight { get; set; }
		public ResizeMode ResizeMode { get; set; }
		public SizeToContent SizeToContent { get; set; }
		public WindowStartupLocation WindowStartupLocation { get; set; }

		/// <summary>
		/// Width and height default to NaN, which WPF treats as automatic. With
		/// SizeToContent.WidthAndHeight, the default window sizes to its content, cannot be resized
		/// and opens centered on the screen.
		/// </summary>
		public WindowParameters(double width = Double.NaN, double height = Double.NaN, double minWidth = 0, double minHeight = 0, ResizeMode resizeMode = ResizeMode.NoResize, SizeToContent sizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
		{
			Width = width;
			Height = height;
			MinWidth = minWidth;
			MinHeight = minHeight;
			ResizeMode = resizeMode;
			SizeToContent = sizeToContent;
			WindowStartupLocation = windowStartupLocation;
		}
	}
}
